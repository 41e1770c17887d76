/*
 * Chooses one of five languages from the prefix of the thread culture and loads the texts for that
 * language from Content/Localization/<Language>.xml. It then answers text lookups by id and sprite
 * lookups by a language suffix. A single, lazily created instance holds the language and the
 * texts. GetSourceRectangle is static but reads that instance, so Instance must be read at least
 * once before it is called.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using BunnyIntermediateRuntime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalvoLor.Utils;
using SpriteSheetRuntime;
using System.Xml.Linq;

namespace JalvoLor.Localization {
    /// <summary>
    /// contains text localized in the current language
    /// </summary>
    public class Localization {

        private static Localization localization;
        private LocalizedText[] localizedTexts;
        private CurrentLanguage language;

        public static Localization Instance {
            get {
                if (localization == null) {
                    localization = new Localization();
                }
                return localization;
            }
        }
        public CurrentLanguage Language {
            get {
                return language;
            }
        }

        private Localization() {
            // The culture name decides the language: "fr-FR" becomes French, and any unlisted
            // prefix, such as "pt-BR", falls back to English.
            var lang = Thread.CurrentThread.CurrentCulture.ToString();

            if (lang.ToLower().StartsWith("fr")) {
                language = CurrentLanguage.French;
            } else if (lang.ToLower().StartsWith("de")) {
                language = CurrentLanguage.German;
            } else if (lang.ToLower().StartsWith("it")) {
                language = CurrentLanguage.Italian;
            } else if (lang.ToLower().StartsWith("es")) {
                language = CurrentLanguage.Spanish;
            } else {
                language = CurrentLanguage.English;
            }

            LoadXML();
        }

        /// <summary>
        /// Loads the current localized text from xml file contained in localization folder.
        /// </summary>
        private void LoadXML() {
            var stream = TitleContainer.OpenStream(XMLForCurrentCulture());
            var document = XDocument.Load(stream);
            stream.Dispose();
            // Every Text element needs both an id and a text attribute; a missing one makes Value
            // throw a NullReferenceException.
            localizedTexts = document.Descendants("Text").Select(text => new LocalizedText() { Id = text.Attribute("id").Value, Text = text.Attribute("text").Value }).ToArray();
        }

        /// <summary>
        /// Choice of the XMLFile regarding to the current culture
        /// </summary>
        /// <returns>the path of the xml file for the current language</returns>
        private string XMLForCurrentCulture() {
            var path = new StringBuilder();
            path.Append("Content/Localization/");
            // Appends the enum name, so German gives "Content/Localization/German.xml".
            path.Append(language);
            path.Append(".xml");
            return path.ToString();
        }



        public string GetLocalizedText(LocalizationHelper.Elements element) {
            // Ids are compared with the enum member names. When there is no match, First throws
            // InvalidOperationException; with duplicate ids, the first one in the file wins.
            return localizedTexts.First(e => e.Id == element.ToString()).Text;
        }

        public static Rectangle GetSourceRectangle(string parentFolder, SpriteSheet spriteSheet) {
            // For example, parentFolder "Title" in German looks up "Title_German" and falls back
            // to "Title_English" when the sheet lacks it.
            var sourceRectangleName = parentFolder + "_" + localization.Language.ToString();
            if (spriteSheet.ContainsTexture(sourceRectangleName)) {
                return spriteSheet.SourceRectangle(sourceRectangleName);
            }
            else {
                return spriteSheet.SourceRectangle(parentFolder + "_" + CurrentLanguage.English.ToString());
            }
        }
    }
}
