/*
 * Holds the settings for one resistance level, as kept in SpotRule.ResistanceConfig: a type code,
 * a percent and its shrink amount, a floor percent, a rolling scan size, batch-close settings, and
 * the indicator GID and option that gate the level.
 */
namespace CaltaZa.DTO
{
    public class ResistanceItemInfo
    {
        // 阻力类型
        private int _ResistanceType = 0;
        public int ResistanceType { get => _ResistanceType; set => _ResistanceType = value; }

        // 阻力体现百分比
        private decimal _ResistancePercent = 0;
        /// <summary>
        /// Paired with ResistancePercentBack and MinResistancePercent; nothing here orders the
        /// three, so any combination of values is stored as given.
        /// </summary>
        public decimal ResistancePercent { get => _ResistancePercent; set => _ResistancePercent = value; }

        // 阻力缩减百分比
        private decimal _ResistancePercentBack = 0;
        public decimal ResistancePercentBack { get => _ResistancePercentBack; set => _ResistancePercentBack = value; }

        // 所匹配的指标的GID（若为空或无效则始终匹配）
        private string _IndicatorGID = "";
        public string IndicatorGID { get => _IndicatorGID; set => _IndicatorGID = value; }

        // 指标选项（0不做判断，1自然匹配，2反向匹配，3强制匹配当前无效指标）
        private int _IndicatorOption = 0;
        public int IndicatorOption { get => _IndicatorOption; set => _IndicatorOption = value; }

        // 最小百分比值
        private decimal _MinResistancePercent = 0;
        public decimal MinResistancePercent { get => _MinResistancePercent; set => _MinResistancePercent = value; }

        // 滚动扫描量
        private int _RollingSize = 0;
        public int RollingSize { get => _RollingSize; set => _RollingSize = value; }

        // 分批平仓类型
        private int _BatchCloseType = 0;
        /// <summary>
        /// Batch-close type and percent are independent fields; a BatchClosePercent is stored even
        /// when BatchCloseType is left at zero.
        /// </summary>
        public int BatchCloseType { get => _BatchCloseType; set => _BatchCloseType = value; }

        // 分批平仓百分比
        private decimal _BatchClosePercent = 0;
        public decimal BatchClosePercent { get => _BatchClosePercent; set => _BatchClosePercent = value; }
    }
}
