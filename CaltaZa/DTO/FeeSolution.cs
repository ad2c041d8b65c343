/*
 * Stores a named pair of fee rates, OpenRate and CloseRate, keyed by GID; both default to 0 and
 * nothing here bounds or validates them.
 */
namespace CaltaZa.DTO
{
    public class FeeSolution
    {
        private string _GID = "";
        private string _SolutionName = "";
        private decimal _OpenRate = 0;
        private decimal _CloseRate = 0;

        public string GID { get => _GID; set => _GID = value; }
        public string SolutionName { get => _SolutionName; set => _SolutionName = value; }
        public decimal OpenRate { get => _OpenRate; set => _OpenRate = value; }
        public decimal CloseRate { get => _CloseRate; set => _CloseRate = value; }
    }
}
