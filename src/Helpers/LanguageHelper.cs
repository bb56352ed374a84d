/*
 * Builds a table of the app's supported languages, picks one from a stored setting or the phone
 * locale, and serves translated strings from that language's .resx file. The constructor fills the
 * language table and per-language file paths, then chooses the selected language by matching
 * three-letter codes. The first Get loads the selected language's strings and English fallback
 * strings into two dictionaries and switches the font mode. Lookups fall back from the selected
 * language to English to the raw ID. Right-to-left and 12-hour checks read the loaded language, so
 * they report for nothing until a string has been fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using System.Xml;
using RalreNor.AndroidHelpers;
using Java.Util;

namespace RalreNor.Helpers
{
    public class LanguageHelper
    {
        /// <summary>
        /// Besides the real languages, None marks that no resource file has been loaded yet.
        /// </summary>
        public enum LanguageName
        {
            Dutch,
            Turkish,
            German,
            Czech,
            Italian,
            PortugueseBrazilian,
            SerbianCyrilic,
            Spanish,
            French,
            Hungarian,
            Latvian,
            Russian,
            Romanian,
            Vietnamese,
            Hindi,
            Polish,
            Ukrainian,
            Slovak,
            Croatian,
            Lithuanian,
            Malay,
            Arabic,
            Bulgarian,
            Greek,
            Swedish,
            Finnish,
            Hebrew,
            Slovenian,
            Indonesian,
            Danish,
            Korean,
            Japanese,
            Galician,
            Norwegian,
            Chinese,
            English,
            None
        }

        /// <summary>
        /// One entry in the language table: Codes are the three-letter ISO 639 codes matched
        /// against the phone or stored locale, FileName is the suffix used to build the .resx path,
        /// and LanguageLabel is the language's name written in that language.
        /// </summary>
        public class LanguageObject
        {
            /// <summary>
            /// Empty until Initialize builds it from FileName.
            /// </summary>
            public string Path = "";
            public LanguageName Name = LanguageName.English;
            public string[] Codes = new string[] { "eng" };
            public string FileName = "";
            public string LanguageLabel = "english";

            public LanguageObject(LanguageName name, string code, string fileName, string langLabel)
                : this(name, new string[] { code }, fileName, langLabel)
            { }

            public LanguageObject(LanguageName name, string[] codes, string fileName, string langLabel)
            {
                Name = name;
                Codes = codes;
                FileName = fileName;
                LanguageLabel = langLabel;
            }
        }

        /// <summary>
        /// Order matters: GetSystemUICulture returns the first entry whose Codes match, and
        /// Initialize rebuilds the list from scratch.
        /// </summary>
        public List<LanguageObject> Languages = new List<LanguageObject>();

        /// <summary>
        /// Keyed by LanguageName, so each name may appear only once in Languages, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        Dictionary<LanguageName, string> languagePaths = new Dictionary<LanguageName, string>();
        /// <summary>
        /// Strings of the loaded language; resources holds the language in use and enResources the
        /// English file used for fallback and first-letter casing.
        /// </summary>
        Dictionary<string, string> resources = new Dictionary<string, string>();
        Dictionary<string, string> enResources = new Dictionary<string, string>();
        /// <summary>
        /// Stays None until LoadResources succeeds; Get compares it with selectedLanguage to decide
        /// whether to load.
        /// </summary>
        LanguageName loadedLanguage = LanguageName.None;
        /// <summary>
        /// Assigned only in the constructor, so a changed stored language takes effect only on a
        /// new instance.
        /// </summary>
        LanguageName selectedLanguage = LanguageName.English;

        public LanguageHelper()
        {
            // Must run first: GetSystemUICulture searches the Languages list that Initialize
            // fills.
            Initialize();
            selectedLanguage = GetSystemUICulture();
        }

        #region Init

        void Initialize()
        {
            // The IS_ORANGE build gets only Slovak; other builds get the full list, with Japanese
            // and the beta languages added only when their flags are set.
            Languages.Clear();

            if (Activity1.IS_ORANGE)
            {
                Languages.Add(new LanguageObject(LanguageName.Slovak, new string[] { "slo", "slk" }, "sk", "slovenčina"));
            }
            else
            {
                Languages.Add(new LanguageObject(LanguageName.Arabic, "ara", "ar", "arabic"));
                Languages.Add(new LanguageObject(LanguageName.Czech, new string[] { "cze", "ces" }, "cs", "čeština"));
                Languages.Add(new LanguageObject(LanguageName.Danish, "dan", "da", "dansk"));
                Languages.Add(new LanguageObject(LanguageName.Dutch, new string[] { "dut", "nld" }, "nl", "nederlands"));
                Languages.Add(new LanguageObject(LanguageName.Romanian, new string[] { "ron", "rum" }, "ro", "română"));
                Languages.Add(new LanguageObject(LanguageName.Turkish, "tur", "tr", "türkçe"));
                Languages.Add(new LanguageObject(LanguageName.German, new string[] { "ger", "deu" }, "de", "deutsch"));
                Languages.Add(new LanguageObject(LanguageName.Italian, "ita", "it", "italiano"));
                Languages.Add(new LanguageObject(LanguageName.PortugueseBrazilian, "por", "pt_BR", "português"));
                Languages.Add(new LanguageObject(LanguageName.SerbianCyrilic, "srp", "sr", "српски језик"));
                Languages.Add(new LanguageObject(LanguageName.Spanish, "spa", "es_ES", "español"));
                Languages.Add(new LanguageObject(LanguageName.Slovak, new string[] { "slo", "slk" }, "sk", "slovenčina"));
                Languages.Add(new LanguageObject(LanguageName.Russian, "rus", "ru", "русский"));
                Languages.Add(new LanguageObject(LanguageName.English, "eng", "", "english"));
                Languages.Add(new LanguageObject(LanguageName.French, new string[] { "fre", "fra" }, "fr", "français"));
                Languages.Add(new LanguageObject(LanguageName.Croatian, "hrv", "hr", "hrvatski"));
                Languages.Add(new LanguageObject(LanguageName.Hungarian, "hun", "hu", "magyar"));
                Languages.Add(new LanguageObject(LanguageName.Malay, new string[] { "msa", "may", "zsm" }, "ms", "bahasa Melayu"));
                Languages.Add(new LanguageObject(LanguageName.Bulgarian, new string[] { "bul", "chu" }, "bg", "български"));
                Languages.Add(new LanguageObject(LanguageName.Greek, new string[] { "gre", "ell" }, "el", "ελληνικά"));
                Languages.Add(new LanguageObject(LanguageName.Finnish, "fin", "fi", "suomi"));
                Languages.Add(new LanguageObject(LanguageName.Polish, "pol", "pl", "polski"));
                Languages.Add(new LanguageObject(LanguageName.Latvian, "lav", "lv", "latviešu"));
                Languages.Add(new LanguageObject(LanguageName.Indonesian, "ind", "id", "bahasa Indonesia"));
                Languages.Add(new LanguageObject(LanguageName.Galician, "glg", "gl", "galego"));
                Languages.Add(new LanguageObject(LanguageName.Norwegian, new string[] { "nor", "nno", "nob" }, "no", "norsk"));
                Languages.Add(new LanguageObject(LanguageName.Slovenian, "slv", "sl", "slovenščina"));
                Languages.Add(new LanguageObject(LanguageName.Swedish, "swe", "sv_SE", "svenska"));
                Languages.Add(new LanguageObject(LanguageName.Vietnamese, "vie", "vi", "vietnamese"));
                Languages.Add(new LanguageObject(LanguageName.Chinese, new string[] { "zho", "chi", "cdo", "cjy", "cmn", "cpx", "czh", "czo", "gan", "hak", "hsn", "mnp", "nan", "wuu", "yue" }, "zh_CN", "chinese"));

                if(Activity1.IS_JAPAN)
                    Languages.Add(new LanguageObject(LanguageName.Japanese, "jpn", "ja", "japanese"));

                if (Activity1.ALLOW_BETA_LANGUAGES)
                {
                    Languages.Add(new LanguageObject(LanguageName.Hebrew, "heb", "he", "hebrew"));
                    Languages.Add(new LanguageObject(LanguageName.Ukrainian, "ukr", "uk", "українська"));
                    Languages.Add(new LanguageObject(LanguageName.Hindi, "hin", "hi", "hindī"));
                    Languages.Add(new LanguageObject(LanguageName.Lithuanian, "lit", "lt", "lietuviu"));
                    Languages.Add(new LanguageObject(LanguageName.Korean, "kor", "ko", "korean"));
                }
            }

            // Each path is "Languages\Lang.eng" plus an optional FileName suffix, e.g. English
            // with an empty FileName gives "Languages\Lang.eng.resx" and Czech gives
            // "Languages\Lang.eng.cs.resx".
            languagePaths.Clear();
            string path1 = "Languages\\Lang.eng";

            foreach (LanguageObject lng in Languages)
            {
                if (lng.FileName == "")
                    lng.Path = path1 + ".resx";
                else
                    lng.Path = path1 + "." + lng.FileName + ".resx";

                languagePaths.Add(lng.Name, lng.Path);
            }
        }

        /// <summary>
        /// Maps the three-letter code to a LanguageName, e.g. "deu" or "ger" gives German; a code
        /// no entry lists gives English.
        /// </summary>
        public LanguageName GetSystemUICulture()
        {
            if (Activity1.IS_ORANGE)
                return LanguageName.Slovak;

            var cultureStr = GetSelectedPhoneCulture3Chars();

            var languageObj = from x in Languages
                              where x.Codes.Contains(cultureStr)
                              select x;

            if (languageObj.Count() < 1)
                return LanguageName.English;

            // If several entries listed the same code, the earliest in Languages would win.
            return languageObj.First().Name;
        }

        /// <summary>
        /// A non-empty stored setting overrides the phone locale; otherwise the Java Locale's
        /// ISO3Language is used, e.g. "ces" for Czech.
        /// </summary>
        public string GetSelectedPhoneCulture3Chars()
        {
            if(Activity1.IS_ORANGE)
                return "svk";

            var cultureStr = Locale.Default.ISO3Language;
            var selectedLanguage = IsoStorage.Load("Language_SettingsAdapter2");

            if (!string.IsNullOrEmpty(selectedLanguage))
                cultureStr = selectedLanguage;

            return cultureStr;
        }

        /// <summary>
        /// Writes the value GetSelectedPhoneCulture3Chars reads back; selectedLanguage on this
        /// instance is not changed.
        /// </summary>
        public void SavePhoneCulture3Chars(string locale)
        {
            IsoStorage.Save("Language_SettingsAdapter2", locale);
        }

        public LanguageName GetLoadedLanguage()
        {
            return loadedLanguage;
        }

        #endregion

        #region Get word

        /// <summary>
        /// Returns the text for ID; the load check at the top means the first call reads the .resx
        /// files and later calls reuse the dictionaries.
        /// </summary>
        public string Get(string ID)
        {
            if (loadedLanguage != selectedLanguage)
                LoadResources(selectedLanguage);

            // These English IDs return fixed text without consulting the resource file.
            if (selectedLanguage == LanguageName.English)
            {
                if (ID == "favs_small" || ID == "favs_small2")
                    return "favorites";
                else if (ID == "lowprofile")
                    return "hidden buttons";
                else if (ID == "panel-shown")
                    return "shown";
                else if (ID == "panel-hidden")
                    return "hidden";            
                else if (ID == "lang_eng")
                    return "english";
                else if (ID == "lang_ces")
                    return "czech";
                else if (ID == "vr_custom")
                    return "custom";
            }   
            
            // Checked after the English overrides; comparing a null ID with string literals there
            // does not throw.
            if (string.IsNullOrEmpty(ID))
                return "";

            // Alternate IDs fall back to an older key when the loaded file lacks the newer one.
            if (ID == "rate_dialog_1" && !resources.ContainsKey(ID))
                ID = "rate_dialog";

            if (ID == "recipient_btn" && !resources.ContainsKey(ID))
                ID = "next_btn";

            if (resources.ContainsKey(ID))
            {
                // The English value guides the casing of the translated value's first letter.
                var eng = ""; //For comparison first char - sometimes heading is uppercase and not loaded language, sometimes lowercase and loaded is correct
                if (enResources.ContainsKey(ID))
                    eng = enResources[ID];

                var w = resources[ID];
                w = NormalizeFirstChar(w, eng);
                w = ReplaceProblematicChars(w);
                return w;
            }
            else if (enResources.ContainsKey(ID))
                return enResources[ID];
            else
            {
                // Unknown IDs come back as the ID itself, except this one, which yields an empty
                // string.
                if(ID == "read_items_bottom")
                    return "";

                return ID;
            }
        }

        /// <summary>
        /// Makes the translation's first letter follow the English string's case, e.g. English
        /// "Settings" with "nastavenia" gives "Nastavenia", and English "next" with "Ďalej" gives
        /// "ďalej".
        /// </summary>
        private string NormalizeFirstChar(string specificLang, string eng)
        {
            if (specificLang == eng)
                return specificLang;

            // An empty string has no first character to compare, so indexing [0] below needs both
            // to be non-empty.
            if (string.IsNullOrEmpty(eng) || string.IsNullOrEmpty(specificLang))
                return specificLang;

            // German is left as translated because its capitals depend on grammar, not on the
            // English casing.
            if (selectedLanguage == LanguageName.German) //Nemčina píše všetko, čo je vetný člen uppercase. Lowercase prvé písmeno funguje len pozvdovému použitiu bez vetného člena - z jenho na dva, nie z dal na daj
                return specificLang;

            //Lowercase Slovak/English
			if (char.IsUpper(eng[0]) && char.IsLower(specificLang[0]) && !eng.Contains("MENU") && !eng.Contains("SOS") && !eng.Contains("OK") && !eng.Contains("SMS"))
                specificLang = char.ToUpper(specificLang[0]) + specificLang.Substring(1);

            //Uppercast Slovak/English
            if (char.IsLower(eng[0]) && char.IsUpper(specificLang[0]) && !specificLang.Contains("ABC") && !specificLang.Contains("QWERT") && !specificLang.Contains("AZERT")) //azert francuzka klavesnica
                specificLang = char.ToLower(specificLang[0]) + specificLang.Substring(1);

            return specificLang;
        }

        public string ReplaceProblematicChars(string word)
        {
            return word;
        }
        
        /// <summary>
        /// Does nothing for a language without a path, leaving loadedLanguage unchanged.
        /// </summary>
        private void LoadResources(LanguageName lang)
        {
            if (languagePaths.ContainsKey(lang)) 
            {
                resources = LoadResourceFromXML(languagePaths[lang]);

                string enPath;

                // In the IS_ORANGE build the fallback file is the Slovak one; otherwise it is the
                // only path ending in "eng.resx", since other paths end in "eng.xx.resx".
                if (Activity1.IS_ORANGE)
                    enPath = languagePaths[lang];
                else
                    enPath = languagePaths.Where(x => x.Value.Contains("eng.resx")).First().Value;

                enResources = LoadResourceFromXML(enPath);
                // Set even when reading a file fails, because LoadResourceFromXML then returns an
                // empty or partial dictionary rather than throwing.
                loadedLanguage = lang;

                UpdateSpecialCharactersSettings(lang);
            }
        }

        /// <summary>
        /// Exactly one of the two font flags is turned on: hybrid fonts for languages
        /// IsSpecialCharacterLanguage lists or for the IS_JAPAN build, MonoGame fonts for all
        /// others.
        /// </summary>
        public void UpdateSpecialCharactersSettings(LanguageName lang)
        {
            if (IsSpecialCharacterLanguage(lang) || Activity1.IS_JAPAN)
            {
                Engine.Fonts.DrawMonogameFonts = false;
                Engine.Fonts.DrawHybridFonts = true;

            }
            else
            {
                Engine.Fonts.DrawMonogameFonts = true;
                Engine.Fonts.DrawHybridFonts = false;
            }
        }

        public bool IsSpecialCharacterLanguage(LanguageName lang)
        {
            if (lang == LanguageName.Arabic
                || lang == LanguageName.Hebrew
                || lang == LanguageName.Vietnamese
                || lang == LanguageName.Japanese
                || lang == LanguageName.Hindi
                || lang == LanguageName.Korean
                || lang == LanguageName.Chinese)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Resources

        /// <summary>
        /// Reads a .resx file opened through MonoGame's TitleContainer and returns name to value
        /// pairs from its top-level data elements.
        /// </summary>
        private Dictionary<string, string> LoadResourceFromXML(string fileName)
        {
            var dict = new Dictionary<string, string>();

            try
            {
                using (var stream = TitleContainer.OpenStream(fileName))
                using (XmlTextReader xml = new XmlTextReader(stream))
                {
                    // With no resolver, external DTDs or entities referenced by the file are not
                    // fetched.
                    xml.XmlResolver = null;

                    while (xml.Read())
                    {
                        if (xml.Depth == 1 && xml.NodeType == XmlNodeType.Element && xml.Name == "data")
                        {
                            string dataName = xml.GetAttribute("name");
                            // Two reads step from the data element past the whitespace text to its
                            // value child element; this depends on that layout of the file.
                            xml.Read(); xml.Read();
                            if (xml.Name == "value")
                            {
                                xml.Read();
                                var text = xml.Value;
                                // A name seen twice keeps its first value.
                                if (!dict.ContainsKey(dataName))
                                    dict.Add(dataName, text);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and the entries read so far are still
                // returned.
                ExceptionLogger.LogException(ex, false, true);
            }

            return dict;
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Gives the display text for item i of a settings entry: untranslated items show their
        /// language label or raw text, the rest go through the shared Engine.Lang instance's Get.
        /// </summary>
        public string GetCorrectLanguageLabel(DataLayer.SettingsAdapter.SetItem setItem, int i)
        {
            var id = "";

            if (setItem.DoNotTranslateItems)
            {
                if (setItem.LoadLanguageLabels)
                    id = setItem.Items[i].LanguageLabelItem;
                else
                    id = setItem.Items[i].Item;
            }
            else
            {
                id = Engine.Lang.Get(setItem.Items[i].Item);
            }

            return id;
        }

        /// <summary>
        /// Uses the loaded language, so before the first Get it is None and the result is false.
        /// </summary>
        public bool IsRightToLeftLanguage()
        {
            var loadedLanguage = GetLoadedLanguage();

            if (loadedLanguage == LanguageName.Arabic 
                || loadedLanguage == LanguageName.Hebrew)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// English and Arabic report 12-hour time; like the right-to-left check, it reads the
        /// loaded language.
        /// </summary>
        public bool Is12HourLanguage()
        {
            var loadedLanguage = GetLoadedLanguage();

            if (loadedLanguage == LanguageName.English ||
                loadedLanguage == LanguageName.Arabic)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
