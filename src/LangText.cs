using System.ComponentModel;

namespace AVIndexer
{
    /// <summary>
    /// A text in one language, such as a title of the creation.
    /// </summary>
    [TypeConverter(typeof(Creation.LangTextConverter))]
    public class LangText
    {
        private string _lang = "it";
        private string _text = "";

        public LangText() { }

        public LangText(string lang, string text)
        {
            _lang = lang;
            _text = text;
        }

        [DisplayName("Lingua")]
        public string Lang
        {
            get { return _lang; }
            set { _lang = value; }
        }

        [DisplayName("Testo")]
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
    }
}
