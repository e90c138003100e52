/*
 * Counts and collects the customer and transfer orders held by the REST layer, and falls back to
 * OfflineManager when the REST calls throw OfflineException. The count asks for "open" orders when
 * App.Settings.enablepartialorders is 1 and for "pick" orders otherwise. The list always asks for
 * "open" orders and wraps each result in a Rest.Order.
 */
namespace Core.Data
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    internal static class PartialOrderManagement
    {

        public static async Task<int> GetNumberOfAllocatedOrders()
        {
            int numberOfOrders = 0;

            try
            {
                // Both counts use the same status string, so the two can be added. With
                // enablepartialorders at 1 the string is "open"; any other value gives "pick".
                int numberCOrders = await Rest.RestManager.GetCustomerOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick", true);
                int numberTOrders = await Rest.RestManager.GetTransferOrdersCountAysnc(App.Settings.enablepartialorders == 1 ? "open" : "pick", true);

                numberOfOrders = numberCOrders + numberTOrders;
            }
            catch (OfflineException)
            {
                // The offline count replaces the whole result. If the transfer count throws after
                // the customer count has arrived, that first count is thrown away.
                numberOfOrders = OfflineManager.GetOrdersCount();
            }

            return numberOfOrders;
        }

        public static async Task<int> UpdateHomePageCount()
        {
            return await GetNumberOfAllocatedOrders();
        }

        #region Partial Order Methods

        public static async Task<List<Rest.Order>> RemoveUnallocatedOrders(bool includeItems = false, bool includeAllWarehouses = false)
        {
            List <Rest.CustomerOrder> customerOrders = new List<Rest.CustomerOrder>();
            List <Rest.TransferOrder> transferOrders = new List<Rest.TransferOrder> ();

            List <Rest.Order> orders = new List <Rest.Order> ();

            // Both requests start before either is awaited, so they can run at the same time.
            var customerOrdersTask = Rest.RestManager.GetCustomerOrdersAsync("open", true, includeItems, includeAllWarehouses);
            var transferOrdersTask = Rest.RestManager.GetTransferOrdersAsync("open", true, includeItems, includeAllWarehouses);

            try
            {
                customerOrders = await customerOrdersTask.ConfigureAwait(false);
                transferOrders = await transferOrdersTask.ConfigureAwait(false);

                // Transfer orders go into the list before customer orders. A null list is skipped
                // rather than throwing.
                if (transferOrders != null)
                    foreach (Rest.TransferOrder transferOrder in transferOrders)
                        orders.Add(new Core.Rest.Order(transferOrder));

                if (customerOrders != null)
                    foreach (Rest.CustomerOrder customerOrder in customerOrders)
                        orders.Add(new Core.Rest.Order(customerOrder));
                return orders;
            }
            catch(OfflineException)
            {
                // The stored offline orders take the place of any orders already added to the
                // list.
                return OfflineManager.GetOfflineOrders(false);
            }
            catch(Exception ex)
            {
                // Any other failure is reported and the method falls through. It then returns
                // whatever orders were added before the failure, which may be none.
                App.ReportException(ex);
            }

            return orders;
        }

        #endregion
    }
}
