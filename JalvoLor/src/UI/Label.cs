/*
 * Draws multi-line text wrapped to a rectangle's width. Constructing the label or setting Text
 * splits the text on line breaks, word-wraps each line through SplitLine, then reapplies the
 * alignment. The alignment stores each line's draw origin as zero, half the measured width or the
 * full width. Draw anchors at the rectangle's left, centre or right, lets those origins shift each
 * line, and steps down by the scaled line spacing. Changing X or Y does not re-wrap; only Text
 * does.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using JalvoLor.Utils;

namespace JalvoLor.UI
{
    public class Label
    {
        public enum TextAlignment
        {
            Left,
            Center,
            Right
        }
        
        /// <summary>
        /// One wrapped line plus the DrawString origin that aligns it; Alignment sets origin.X, and
        /// origin.Y stays 0.
        /// </summary>
        class TextLine
        {
            public string text;
            public Vector2 origin;

            public TextLine(string text)
            {
                this.text = text;
                this.origin = Vector2.Zero;
            }

            public TextLine(string text, Vector2 origin)
            {
                this.text = text;
                this.origin = origin;
            }
        }

        private SpriteFont font;
        private float scale;
        private Rectangle destinationRectangle;
        private List<TextLine> textLines;
        private TextAlignment currentAlignment;
        private string originalText;

        public int LinesCount { get { return textLines.Count; } }
        public float Width { get { return destinationRectangle.Width; } }
        /// <summary>
        /// Lines × line spacing × scale; for example, 3 lines with spacing 20 at scale 1.5 gives
        /// 90. Width is the rectangle's width, not the text's.
        /// </summary>
        public float Height { get { return textLines.Count*font.LineSpacing*scale; }}
        public int X { get { return destinationRectangle.X; } set { destinationRectangle.X = value; } }
        public int Y { get { return destinationRectangle.Y; } set { destinationRectangle.Y = value; } }

        /// <summary>
        /// The setter recomputes the origins of the current lines. SplitText calls it again because
        /// new lines start with a zero origin.
        /// </summary>
        public TextAlignment Alignment
        {
            get { return currentAlignment; }
            set
            {
                switch (value)
                {
                    case TextAlignment.Left:
                        foreach (TextLine tl in textLines)
                        {
                            tl.origin.X = 0;
                        }
                        break;

                    case TextAlignment.Center:
                        foreach (TextLine tl in textLines)
                        {
                            tl.origin.X = font.MeasureString(tl.text).X / 2f;
                        }
                        break;

                    case TextAlignment.Right:
                        foreach (TextLine tl in textLines)
                        {
                            tl.origin.X = font.MeasureString(tl.text).X;
                        }
                        break;
                }
                currentAlignment = value;
            }
        }

        public string Text { 
            get { return originalText; }
            set
            {
                originalText = value;
                SplitText();
            }
        }

        public Color Color { get; set; }

        public Label(SpriteFont font, string text, Color textColor, Rectangle destinationRectangle, float scale)
        {
            this.font = font;
            this.originalText = text;
            this.Color = textColor;
            this.destinationRectangle = destinationRectangle;
            this.scale = scale;
            this.textLines = new List<TextLine>();
            
            SplitText();
            // Left is also the enum default, which SplitText has already applied.
            Alignment = TextAlignment.Left;
        }

        public Label(SpriteFont font, string text, Color textColor, int X, int Y, float scale)
        {
            this.font = font;
            this.originalText = text;
            this.Color = textColor;
            // Without a rectangle, the text area runs from (X, Y) to the screen's bottom-right, so
            // the wrap width is the screen width minus X.
            this.destinationRectangle = new Rectangle(X, Y, Helper.GetScreenWidth() - X, Helper.GetScreenHeight() - Y);
            this.scale = scale;
            this.textLines = new List<TextLine>();

            SplitText();
            Alignment = TextAlignment.Left;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Draw(spriteBatch, 1);
        }

		/// <summary>
		/// Alpha scales the colour, so 0 draws invisibly and 1 at full colour.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, float alpha)
		{
			Vector2 origin = Vector2.Zero;
			origin.Y = destinationRectangle.Top;

			switch (currentAlignment)
			{
				case TextAlignment.Left:
					origin.X = destinationRectangle.Left;
					break;

				case TextAlignment.Center:
					origin.X = destinationRectangle.Center.X;
					break;

				case TextAlignment.Right:
					origin.X = destinationRectangle.Right;
					break;
			}

			for (int i = 0; i < textLines.Count; i++)
			{
				spriteBatch.DrawString(font, textLines[i].text, origin, Color * alpha, 0, textLines[i].origin, scale, SpriteEffects.None, 0);
				origin.Y += font.LineSpacing*scale;
			}
		}

        private void SplitText()
        {
            textLines.Clear();

            // Empty entries are kept, so blank lines survive as empty lines and add to Height.
            string[] originalLines = originalText.Split(new string[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);
            
            foreach (string line in originalLines)
            {
                // A line that fits at the current scale is kept whole.
                if ((font.MeasureString(line).X * scale) <= destinationRectangle.Width)
                {
                    textLines.Add(new TextLine(line));
                }
                else
                {
                    List<string> lineSplitted = SplitLine(line, destinationRectangle.Width);

                    foreach (string ll in lineSplitted)
                    {
                        textLines.Add(new TextLine(ll));
                    }
                }
            }

            Alignment = currentAlignment;
        }

        /// <summary>
        /// Greedy word wrap. Runs of spaces collapse, and words are packed while the current width
        /// plus a space plus the next word stays under maxWidth. A word at least maxWidth wide is
        /// broken character by character onto its own lines, and its tail starts the next line.
        /// </summary>
        private List<string> SplitLine(string currentFullLine, int maxWidth)
        {
            List<string> output = new List<string>();
            string[] lines = currentFullLine.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);


            float spaceWidth = font.MeasureString(" ").X*scale;

            StringBuilder currentLine = new StringBuilder();
            float currentWidth = 0f;
            bool firstWord = true;

            foreach (var word in lines)
            {
                if ((font.MeasureString(word).X * scale) >= maxWidth)
                {
                    // Flushes the words gathered so far before breaking the long word.
                    if (currentWidth > 0f)
                    {
                        output.Add(currentLine.ToString());
                        currentLine.Clear();

                        currentWidth = 0f;
                        firstWord = true;
                    }

                    StringBuilder currentWord = new StringBuilder(word);
                    StringBuilder nextLine = new StringBuilder();
                    while (currentWord.Length > 0)
                    {
                        nextLine.Append(currentWord[0]);
                        // Width equals maxWidth here because the caller passes the rectangle's
                        // width. The length-1 test keeps at least one character per line. For
                        // example, width 100 and 30-pixel characters turn "abcd" into "abc" and
                        // "d".
                        if ((font.MeasureString(nextLine).X * scale) < Width || nextLine.Length == 1)
                        {
                            currentWord.Remove(0, 1);
                        }
                        else
                        {
                            nextLine.Remove(nextLine.Length-1, 1);
                            output.Add(nextLine.ToString());
                            nextLine.Clear();
                        }
                    }

                    // The leftover piece begins the current line, so the next word follows it
                    // after a space if it fits.
                    if (nextLine.Length > 0)
                    {
                        currentLine.Append(nextLine);
                        currentWidth = (font.MeasureString(nextLine).X * scale);
                        firstWord = false;
                    }
                }
                else if (firstWord)
                {
                    currentLine.Append(word);
                    currentWidth = (font.MeasureString(currentLine).X * scale);
                    firstWord = false;
                }
                else
                {
                    // The test is strictly less than: a current width of 80, a space of 5 and a
                    // word of 15 against a maximum of 100 wraps.
                    if (currentWidth + spaceWidth + (font.MeasureString(word).X * scale) < maxWidth)
                    {
                        currentLine.Append(" " + word);
                    }
                    else
                    {
                        output.Add(currentLine.ToString());
                        currentLine.Clear();
                        currentLine.Append(word);
                        firstWord = false;
                    }
                    currentWidth = (font.MeasureString(currentLine).X * scale);
                }
            }

            // Emits the last line; if nothing was gathered, the line adds no output.
            if (currentWidth > 0f)
            {
                output.Add(currentLine.ToString());
            }

            return output;
        }
    }
}
