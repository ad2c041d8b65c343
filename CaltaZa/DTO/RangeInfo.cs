/*
 * Describes a decimal interval from StartValue to EndValue tied to one indicator GID; nothing here
 * keeps the start at or below the end.
 */
namespace CaltaZa.DTO
{
    public class RangeInfo
    {
        // 下限
        private decimal _StartValue = 0;
        public decimal StartValue { get => _StartValue; set => _StartValue = value; }

        // 上限
        private decimal _EndValue = 0;
        public decimal EndValue { get => _EndValue; set => _EndValue = value; }

        // 所匹配的指标的GID（若为空或无效则始终匹配）
        private string _MatchGID = "";
        public string MatchGID { get => _MatchGID; set => _MatchGID = value; }
    }
}
