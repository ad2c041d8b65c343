/*
 * Holds a template as four strings: its name, a type label, its parameters and an indicator list,
 * each empty by default. The parameters and indicators are kept as plain text here, and this class
 * does not parse them.
 */
namespace CaltaZa.DTO
{
    public class TemplateFile
    {
        private string _TemplateName = "";
        public string TemplateName
        {
            get { return _TemplateName; }
            set { _TemplateName = value; }
        }

        private string _TemplateType = "";
        public string TemplateType
        {
            get { return _TemplateType; }
            set { _TemplateType = value; }
        }

        private string _TemplatePara = "";
        public string TemplatePara
        {
            get { return _TemplatePara; }
            set { _TemplatePara = value; }
        }

        private string _IndicatorList = "";
        public string IndicatorList
        {
            get { return _IndicatorList; }
            set { _IndicatorList = value; }
        }
    }
}
