/*
 * Holds the settings for one reinforcement level, as kept in SpotRule.ReinforceConfig: fee type,
 * amount rate, drop limit and rebound limit, plus the indicator GID and option that gate the
 * level. Every value is a plain field with no range checks.
 */
namespace CaltaZa.DTO
{
    public class ReinforceItemInfo
    {
        // 补仓入场手续费类型
        private int _ReinforceFeeType = 0;
        public int ReinforceFeeType { get => _ReinforceFeeType; set => _ReinforceFeeType = value; }

        // 补仓比率（值小于1，每层补仓金额的比率）
        private decimal _ReinforceRate = 0;
        public decimal ReinforceRate { get => _ReinforceRate; set => _ReinforceRate = value; }

        // 补仓跌幅限制
        private decimal _ReinforcePercent = 0;
        public decimal ReinforcePercent { get => _ReinforcePercent; set => _ReinforcePercent = value; }

        // 补仓回补幅度限制（小于补仓跌幅限制）
        private decimal _ReinforcePercentBack = 0;
        public decimal ReinforcePercentBack { get => _ReinforcePercentBack; set => _ReinforcePercentBack = value; }

        // 所匹配的指标Gid（若为空或无效则始终匹配）
        private string _IndicatorGID = "";
        public string IndicatorGID { get => _IndicatorGID; set => _IndicatorGID = value; }

        // 指标选项（0不做判断，1自然匹配，2反向匹配，3强制匹配当前无效指标）
        private int _IndicatorOption = 0;
        /// <summary>
        /// Stored as a raw int, so values outside the four listed codes are accepted unchanged.
        /// </summary>
        public int IndicatorOption { get => _IndicatorOption; set => _IndicatorOption = value; }
    }
}
