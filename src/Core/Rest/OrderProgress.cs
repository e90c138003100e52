/*
 * Pairs an order id with a completion flag stored as an int.
 */
using Newtonsoft.Json;

namespace Core.Rest;

public class OrderProgress
{
    public OrderProgress()
	{
	}

    public int OrderId { get; set; }

    public int IsCompleted { get; set; }
}
