/*
 * Pairs one position price with its size as plain decimals starting at 0. Nothing here multiplies
 * them or checks their sign, so a negative size is stored as given.
 */
namespace CaltaZa.DTO
{
    public class PositionItem
    {
        private decimal _PositionPrice = 0m;
        /// <summary>
        /// 仓位单元中的仓位价格
        /// </summary>
        public decimal PositionPrice
        {
            get { return _PositionPrice; }
            set { _PositionPrice = value; }
        }

        private decimal _PositionSize = 0m;
        /// <summary>
        /// 吨位大小
        /// </summary>
        public decimal PositionSize
        {
            get { return _PositionSize; }
            set { _PositionSize = value; }
        }
    }
}
