/*
 * Describes one product grant: its code, expiry, holding-amount cap and authorization count, where
 * zero means no expiry and no cap.
 */
namespace CaltaZa.DTO
{
    /// <summary>
    /// 软件授权项
    /// 一个产品只会有一个授权项
    /// </summary>
    public class SoftAuthItem
    {
        private string _ProductCode = "";
        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get => _ProductCode; set => _ProductCode = value; }

        private long _ExpireTime = 0;
        /// <summary>
        /// 产品授权超时时间（为0则为永久授权）
        /// </summary>
        public long ExpireTime { get => _ExpireTime; set => _ExpireTime = value; }

        private decimal _HoldLimit = 0;
        /// <summary>
        /// 产品授权持仓金额限制（为0则不限制）
        /// </summary>
        public decimal HoldLimit { get => _HoldLimit; set => _HoldLimit = value; }

        /// <summary>
        /// Starts at one, unlike the other numeric fields here, so a newly built item counts as a
        /// single authorization until set otherwise.
        /// </summary>
        private int _AuthCount = 1;

        /// <summary>
        /// 授权点数
        /// </summary>
        public int AuthCount { get => _AuthCount; set => _AuthCount = value; }
    }
}
