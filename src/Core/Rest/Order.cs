/*
 * A single order view for picking, built from either a CustomerOrder or a TransferOrder. The id of
 * the kind it was not built from is set to 0, so the nonzero one of CustomerOrderId and
 * TransferOrderId tells which kind it holds. Only the matching item list is filled: COItems for
 * customer orders and TOItems for transfers; the other stays null. TONotes is only set for
 * transfers and CustomerId only for customer orders.
 */
using Core.Data;

namespace Core.Rest;

public class Order
{
    public int CustomerOrderId { get; set; }
    public int TransferOrderId { get; set; }
    public string OrderNumber { get; set; }
    public string CustomerFullName { get; set; }
    public DateTime? OrderedDate { get; set; }
    public int PickClaimerId { get; set; }
    public int ColorIndex { get; set; }
    public bool PartiallyAllocated { get; set; }
    public int PickedCount { get; set; }
    public int DropShipCount { get; set; }
    public int OrderedCount { get; set; }

    public List<CustomerOrderItemAllocation> COItems { get; set; }
    public List<AvailableSerials> AvailableSerials { get; set; }
    public List<TransferOrderItemAllocation> TOItems { get; set; }
    public int WhId { get; set; }
    public string TONotes { get; set; }
    public int CustomerId { get; set; }

    /// <summary>
    /// The parameterless form leaves every field at its default so callers can fill them in.
    /// </summary>
    public Order()
    {
        
    }

    /// <summary>
    /// Dereferences order.Customer and order.PickClaimer, so both must be non-null.
    /// </summary>
    public Order(CustomerOrder order)
    {
        this.CustomerOrderId = order.CustomerOrderId;
        this.TransferOrderId = 0;
        this.OrderNumber = order.OrderNumber;
        this.CustomerFullName = order.Customer.FullName;
        this.OrderedDate = order.OrderedDate;
        this.PickClaimerId = order.PickClaimer.UserId;
        this.PartiallyAllocated = order.PartiallyAllocated;
        this.PickedCount = order.PickedCount;
        this.DropShipCount = order.DropShippedCount;
        this.OrderedCount = order.OrderedCount;
        // The source order's item and serial lists are assigned as they come from its properties.
        this.COItems = order.Items;
        this.AvailableSerials = order.AvailableSerials;
        // The warehouse comes from the customer order's preferred warehouse id.
        this.WhId = order.PreferWhId;
        this.CustomerId = order.Customer.CustomerId;
    }

    public Order(TransferOrder order)
    {
        this.CustomerOrderId = 0;
        this.TransferOrderId = order.TransferOrderId;
        // A transfer has no separate order number, so its id is used as text; id 1523 becomes
        // "1523".
        this.OrderNumber = order.TransferOrderId.ToString();
        this.CustomerFullName = "";
        // The transfer's prepared date stands in as the ordered date, and the customer name is
        // left as "".
        this.OrderedDate = order.PreparedDate;
        // PickClaimer must be non-null, as must OriginWarehouse two lines below.
        this.PickClaimerId = order.PickClaimer.UserId;
        this.PartiallyAllocated = order.PartiallyAllocated;
        this.PickedCount = order.PickedCount;
        this.DropShipCount = order.DropShippedCount;
        this.OrderedCount = order.OrderedCount;
        this.TOItems = order.Items;
        this.AvailableSerials = order.AvailableSerials;
        this.WhId = order.OriginWarehouse.WarehouseId;
        this.TONotes = order.Notes;
    }
}
