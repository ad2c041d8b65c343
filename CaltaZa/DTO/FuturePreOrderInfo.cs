/*
 * Describes one pending order by ID, decimal price, integer ticket amount and integer order type;
 * because TicketAmt is an int, it holds only whole numbers.
 */
namespace CaltaZa.DTO
{
    public class FuturePreOrderInfo
    {
        private string _OrderID = "";
        private decimal _OrderPrice;
        private int _TicketAmt;
        private int _OrderType;

        public string OrderID { get => _OrderID; set => _OrderID = value; }
        public decimal OrderPrice { get => _OrderPrice; set => _OrderPrice = value; }
        public int TicketAmt { get => _TicketAmt; set => _TicketAmt = value; }
        public int OrderType { get => _OrderType; set => _OrderType = value; }
    }
}
