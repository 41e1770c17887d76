/*
 * Turns the frame's touch points into an Up, Down or Clicked state for one rectangle and draws the
 * matching region of a texture, with an optional scaled caption. Update should run before Draw
 * each frame. It resets Status to Up, then walks the touch list. It captures the id of the first
 * finger pressed inside the rectangle and follows only that finger until it lifts. A lift inside
 * raises Clicked and plays the sound through AudioManager. Draw picks the source rectangle and
 * caption colour from Status. While Enabled is false, Update and the one-argument Draw do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalvoLor.Audio;
using JalvoLor.Input;
using System;

namespace JalvoLor.UI {
    public class Button {
        /// <summary>
        /// Clicked holds only for the Update call in which the tracked finger lifts, because the
        /// next call resets Status to Up.
        /// </summary>
        public enum ButtonStatus {
            Up,
            Down,
            Clicked
        }

        private GraphicsDevice graphics;

        // Display and position
        Rectangle destinationRectangle;

        // Which part of the button's graphics to use
        Rectangle sourceTexture;
        /// <summary>
        /// Region drawn while Status is Down or Clicked; sourceTexture is drawn while it is Up.
        /// </summary>
        Rectangle sourceTextureOverlay;

        // Button texture
        private Texture2D spriteTexture;

        // Font
        SpriteFont font;
        String text;
        float textScale;
        /// <summary>
        /// Set only by the two captioned constructors, which centre the caption horizontally on the
        /// whole viewport and vertically on the button.
        /// </summary>
        Vector2 textPosition;
        Color textColorUp;
        Color textColorDown;
        
        SoundEffect sound = null;
        
        // The ID of the touch that started pressing the button.
        private int touchID;
        /// <summary>
        /// Public and overwritten by every enabled Update, so a value written from outside lasts
        /// only until the next call.
        /// </summary>
        public ButtonStatus Status;
        /// <summary>
        /// Update moves to the Clicked state, plays the sound and raises this only if it has at
        /// least one subscriber.
        /// </summary>
        public event EventHandler Clicked;
        private bool enabled = true;

        /// <summary>
        /// Rectangle where the button will be drawn.
        /// </summary>
        public Rectangle DestinationRectangle
        {
            get { return destinationRectangle; }
        }

        /// <summary>
        /// Turning this off forgets the held finger, since Update skips all work and would miss its
        /// lift; Status keeps its last value.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                if (!value) touchID = 0;
            }
        }

        /// <summary>
        /// Constructor for button without sound and text
        /// </summary>
        public Button(Texture2D spriteTexture, Rectangle sourceTexture, Rectangle sourceTextureOverlay, Rectangle destinationRectangle, GraphicsDevice graphics)
        {
            // With font null, Draw skips the caption, so textPosition and both caption colours
            // stay at their defaults.
            this.sound = null;
            this.spriteTexture = spriteTexture;
            this.sourceTextureOverlay = sourceTextureOverlay;
            this.sourceTexture = sourceTexture;
            this.destinationRectangle = destinationRectangle;
            this.font = null;
            this.text = null;
            this.textScale = 0;
            this.graphics = graphics;
            // Zero is the "no finger held" value that Update tests before capturing a new press.
            touchID = 0;
        }

        /// <summary>
        /// Constructor for button with sound, but without text
        /// </summary>
        public Button(SoundEffect sound, Texture2D spriteTexture, Rectangle sourceTexture, Rectangle sourceTextureOverlay, Rectangle destinationRectangle, GraphicsDevice graphics)
        {
            this.sound = sound;
            this.spriteTexture = spriteTexture;
            this.sourceTextureOverlay = sourceTextureOverlay;
            this.sourceTexture = sourceTexture;
            this.destinationRectangle = destinationRectangle;
            this.font = null;
            this.text = null;
            this.textScale = 0;
            this.graphics = graphics;
            touchID = 0;
        }

        /// <summary>
        /// Constructor for button with sound and text
        /// </summary>
        public Button(SoundEffect sound, Texture2D spriteTexture, Rectangle sourceTexture, Rectangle sourceTextureOverlay, Rectangle destinationRectangle, SpriteFont font, string text, float textScale, Color textColorUp, Color textColorDown, GraphicsDevice graphics)
        {
            this.sound = sound;
            this.spriteTexture = spriteTexture;
            this.sourceTexture = sourceTexture;
            this.sourceTextureOverlay = sourceTextureOverlay;
            this.font = font;
            this.text = text;
            this.textScale = textScale;
            this.textColorUp = textColorUp;
            this.textColorDown = textColorDown;
            this.destinationRectangle = destinationRectangle;
            this.graphics = graphics;
            touchID = 0;

            // The measured string is multiplied by the scale, so positioning uses the drawn size,
            // not the font's native size.
            Vector2 size = font.MeasureString(text) * this.textScale;
            // With viewport width 480, scaled size 100 by 40, button Y 300 and height 80: X = 240
            // - 50 = 190 and Y = 300 + 40 - 20 = 320. Height/2 is integer division, so a height of
            // 81 also gives 40.
            textPosition = new Vector2(graphics.Viewport.Width / 2f - size.X / 2, this.destinationRectangle.Y + (destinationRectangle.Height / 2) - size.Y / 2);
        }

        /// <summary>
        /// Constructor for button with text, but no sound
        /// </summary>
        public Button(Texture2D spriteTexture, Rectangle sourceTexture, Rectangle sourceTextureOverlay, Rectangle destinationRectangle, SpriteFont font, string text, float textScale, Color textColorUp, Color textColorDown, GraphicsDevice graphics)
        {
            this.sound = null;
            this.spriteTexture = spriteTexture;
            this.sourceTexture = sourceTexture;
            this.sourceTextureOverlay = sourceTextureOverlay;
            this.font = font;
            this.text = text;
            this.textScale = textScale;
            this.textColorUp = textColorUp;
            this.textColorDown = textColorDown;
            this.destinationRectangle = destinationRectangle;
            this.graphics = graphics;
            touchID = 0;

            Vector2 size = font.MeasureString(text) * this.textScale;
            textPosition = new Vector2(graphics.Viewport.Width / 2f - size.X / 2, this.destinationRectangle.Y + (destinationRectangle.Height / 2) - size.Y / 2);
        }

        /// <summary>
        /// Updates the state of the button.
        /// </summary>
        public void Update(InputState inputState)
        {
            if(enabled)
            {
                // The reset means Down must be re-earned each frame by the tracked finger still
                // being inside.
                Status = ButtonStatus.Up;

                foreach (TouchLocation touchLocation in inputState.TouchState)
                {
                    // A new press counts only if no finger is held yet and it lands inside the
                    // rectangle; a second finger is skipped.
                    if (touchLocation.State == TouchLocationState.Pressed)
                    {
                        // ignore, if there is already a finger on the button
                        if (touchID != 0) continue;

                        // ignore, if the location is outside of the button
                        if (!destinationRectangle.Contains((int)touchLocation.Position.X, (int)touchLocation.Position.Y)) continue;

                        // otherwise save finger id
                        touchID = touchLocation.Id;

                        // and update status
                        Status = ButtonStatus.Down;

                        // Stops scanning, so later touches in the same frame cannot change Status
                        // or the held finger.
                        break;
                    }
                    else if (touchLocation.State == TouchLocationState.Released)
                    {
                        // check if it is the first finger
                        if (touchID != touchLocation.Id) continue;

                        // release the finger
                        touchID = 0;

                        // and check if the position is inside the button
                        if (destinationRectangle.Contains((int)touchLocation.Position.X, (int)touchLocation.Position.Y))
                        {
                            // touchID is already cleared here, so without subscribers a lift
                            // inside leaves Status Up, plays no sound and ends the press.
                            if (Clicked == null) break;
                            Status = ButtonStatus.Clicked;
                            if (sound != null)
                                AudioManager.Instance.PlaySound(sound);
                            // The event is raised last, so handlers see Status already Clicked and
                            // the finger already released.
                            Clicked(this, EventArgs.Empty);
                            break;
                        }
                        else
                        {
                            // Lifting outside forgets the finger without a click, and the button
                            // shows Up.
                            Status = ButtonStatus.Up;
                            continue;
                        }
                    }
                    else
                    {
                        // check if it is the first finger
                        if (touchID != touchLocation.Id) continue;

                        // and check if the position is inside the button
                        if (destinationRectangle.Contains((int)touchLocation.Position.X, (int)touchLocation.Position.Y))
                        {
                            // Moves and stationary frames of the held finger show Down while
                            // inside. Outside, Status stays Up but touchID is kept, so sliding
                            // back in shows Down again and a lift inside still clicks.
                            Status = ButtonStatus.Down;
                            continue;
                        }
                        else
                        {
                            // otherwise nothing is pressed
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the current state of the button.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn while disabled, so a disabled button vanishes from the screen.
            if(enabled)
            {
                // Clicked uses the pressed region too, so the frame of the lift still looks
                // pressed.
                if (Status == ButtonStatus.Down || Status == ButtonStatus.Clicked)
                    spriteBatch.Draw(spriteTexture, destinationRectangle, sourceTextureOverlay, Color.White);
                else
                    spriteBatch.Draw(spriteTexture, destinationRectangle, sourceTexture, Color.White);

                if (font != null)
                {
                    // The caption uses textColorDown for both Down and Clicked, matching the
                    // pressed image.
                    if(Status == ButtonStatus.Up)
                        spriteBatch.DrawString(font, text, textPosition, textColorUp, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    else
                        spriteBatch.DrawString(font, text, textPosition, textColorDown, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Draws the current state of the button with applied color.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Color color)
        {
            // This overload draws regardless of Enabled, and the tint applies only to the texture,
            // not the caption.
            if (Status == ButtonStatus.Down || Status == ButtonStatus.Clicked)
                spriteBatch.Draw(spriteTexture, destinationRectangle, sourceTextureOverlay, color);
            else
                spriteBatch.Draw(spriteTexture, destinationRectangle, sourceTexture, color);

            // The caption is drawn in its own Up or Down colour and ignores the color argument.
            if (font != null)
            {
                if (Status == ButtonStatus.Up)
                    spriteBatch.DrawString(font, text, textPosition, textColorUp, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
                else
                    spriteBatch.DrawString(font, text, textPosition, textColorDown, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
            }
        }
    }
}
