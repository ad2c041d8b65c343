/*
 * Pairs a display Name with a string Value; both start empty rather than null.
 */
namespace CaltaZa.DTO
{
    public class StrKeyValueInfo
    {
        private string _Value = "";
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
    }
}
