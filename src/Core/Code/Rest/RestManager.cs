/*
 * Wraps every HTTP call the app makes to its web service and turns the JSON replies into app model
 * objects, sometimes writing them into local storage on the way. Each public method builds an
 * endpoint and body, then goes through RequestAsync, which maps connection failures to
 * OfflineException, and on to ActualRequestAsync, which picks the URL prefix and auth headers and
 * sends the call. ServiceUrl, chosen once by the static constructor, and TimeOutSeconds, which a
 * caller may raise just before one request, are shared by all calls. Several methods fall back to
 * local counts or save offline copies when an OfflineException reaches them.
 */
using Auth0.OidcClient;
using Core.Data;
using Core.Helpers;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Core.Rest
{
    /// <summary>
    /// All members are static, so the base URL, cache and timeout are process-wide and shared by
    /// concurrent requests.
    /// </summary>
    public static class RestManager
    {
        /// <summary>
        /// Base address for every request; ActualRequestAsync appends "/" and then the service
        /// prefix and endpoint.
        /// </summary>
        public static string ServiceUrl;
        /// <summary>
        /// Created at the end of the static constructor; FlushCache is the only member here that
        /// uses it.
        /// </summary>
        static RestCache Cache;

        /// <summary>
        /// Only Put, Delete and Post get their own branch in ActualRequestAsync; Get, Head, Options
        /// and Trace are all sent as GET.
        /// </summary>
        public enum HttpMethodType
        {
            Get,
            Put,
            Delete,
            Head,
            Options,
            Post,
            Trace
        }

        /// <summary>
        /// Timeout for the next request only: ActualRequestAsync copies it into the client and then
        /// resets it to 32, so a method that sets 300 just before its call gets the long timeout
        /// for that one request.
        /// </summary>
        static int TimeOutSeconds = 32;
        /// <summary>
        /// Runs on first use of RestManager, so the device settings store has to be readable by
        /// then.
        /// </summary>
        static RestManager()
        {
            var settings = DeviceSettingsDataAccess.GetDeviceSettings();
            var defaultStageUrl = "http://app.stockservice.example";
            var defaultProdUrl = "https://app.stockservice.example";
            // App.QuaralixMode swaps in a different pair of default hosts; the stage-to-prod check
            // below compares against whichever pair is chosen.
            if (App.QuaralixMode)
            {
                defaultStageUrl = "http://app.warehouseservice.example";
                defaultProdUrl = "https://app.warehouseservice.example";
            }
            // Three cases: a stored URL is used, after a stage-to-prod rewrite if needed; a
            // settings row with no URL gets the prod default written back; no settings row at all
            // uses the prod default in memory only, with nothing saved.
            if (settings != null && settings.webserviceurl != null && settings.webserviceurl != "")
            {
                if (settings.webserviceurl.Equals(defaultStageUrl))
                {
                    //Monkeypatch to correct usernames saved in local db not loading after staging->prod migration
                    settings.webserviceurl = defaultProdUrl;
                    DeviceSettingsDataAccess.UpdateSettings(settings);
                } 
                // Read after the possible rewrite above, so a stored stage URL is never used as
                // the service address.
                ServiceUrl = settings.webserviceurl;
            }
            else if(settings != null)
            {
                settings.webserviceurl = defaultProdUrl;
                ServiceUrl = settings.webserviceurl;
                DeviceSettingsDataAccess.UpdateSettings(settings);
            }else
            {
                ServiceUrl = defaultProdUrl;
            }
                Cache = new RestCache();
        }

        /// <summary>
        /// Empties the shared RestCache created by the static constructor.
        /// </summary>
        public static void FlushCache()
        {
            Cache.Flush();
        }

        /// <summary>
        /// Gives callers a single exception type for "no connection": socket, web, cancel and
        /// offline failures all come out as OfflineException. An HttpClient timeout throws
        /// TaskCanceledException, an OperationCanceledException, so a slow server is also reported
        /// as offline. Exceptions not listed here, such as the HttpRequestException from a
        /// non-success status, pass through unchanged.
        /// </summary>
        static async Task<string> RequestAsync(string endPoint, HttpMethodType methodtype, bool expectedStatusCode = false, bool useNewApi = false, string content = "", bool usePublicApi = false, bool oldApiPublic = false)
        {
            try
            {
                return await ActualRequestAsync(endPoint, methodtype, content, expectedStatusCode, useNewApi, usePublicApi, oldApiPublic).ConfigureAwait(false);
            }
            catch (SocketException) // Raised by Dns.GetHostEntry when in airplane mode
            {
                throw new OfflineException();
            }
            catch (WebException e) // Raised by HttpClient.Send*Async when device has no connection
            {
                throw new OfflineException();
	        }
            catch (OperationCanceledException e)
            { 
                throw new OfflineException();
            }
            catch (OfflineException e) // Thrown by ActualRequestAsync of no internet
            {
                throw new OfflineException();
            }
        }
        /// <summary>
        /// The content argument comes third here but later in RequestAsync; RequestAsync reorders
        /// its arguments when calling, so callers of RequestAsync use that signature's order.
        /// </summary>
        static async Task<string> ActualRequestAsync(string endPoint, HttpMethodType methodtype, string content, bool expectedStatusCode = false, bool useNewApi = false, bool usePublicApi = false, bool oldApiPublic = false)
        {
            // Checks the platform connectivity state first, so a device with no network fails fast
            // without building a client or waiting for a timeout.
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.None)
            {
                throw new OfflineException();
            }

            // Without a signed-in user a non-public call returns an empty string instead of
            // throwing; callers that parse the reply then have no data to read.
            if (App.LoggedInUser == null && !usePublicApi)
            {
                return "";
            }

            // A new HttpClient is made and disposed per call, so headers set below apply only to
            // this request.
            using (HttpClient client = new HttpClient())
            {
                // The trailing "/" makes the relative path below join under the base: with prefix
                // "rest" and endpoint "/inventory/move" the request goes to ServiceUrl +
                // "/rest/inventory/move".
                client.BaseAddress = new Uri(ServiceUrl + "/");
                string servicePrefix = "services/rest";
                // useNewApi is checked first, so it wins over usePublicApi; this branch needs
                // App.LoggedInUser to be set.
                if (useNewApi)
                {
                    servicePrefix = "rest";
                    // Basic credentials are the Base64 of "securekey:mobiletoken" of the signed-in
                    // user.
                    var newToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(App.LoggedInUser.securekey + ":" + App.LoggedInUser.mobiletoken));
                    // When App.GainAccessToRest is set it replaces the computed credentials, both
                    // here and in the SecureKey header of the old API below.
                    var stableToken = App.GainAccessToRest != null ? App.GainAccessToRest : newToken;
                    client.DefaultRequestHeaders.Add("Authorization", "Basic " + stableToken);
                    client.DefaultRequestHeaders.Add("X-ZenMobileAuth", "1");
                }
                else if (!useNewApi && !usePublicApi)
                {
                    // Old API calls under "services/rest" identify the user by the SecureKey
                    // header alone.
                    client.DefaultRequestHeaders.Add("SecureKey", App.GainAccessToRest != null ? App.GainAccessToRest : App.LoggedInUser.securekey);
                }
                else
                {
                    // Public calls use an empty prefix, so their endpoints are written without a
                    // leading slash, such as "api/auth/mobile" giving ServiceUrl +
                    // "/api/auth/mobile". With oldApiPublic they go under "services/rest" and send
                    // the session id from App.userSession in a session header, so that session
                    // must exist first.
                    servicePrefix = oldApiPublic ? "services/rest" : "";
                    if (oldApiPublic)
                    {
                        client.DefaultRequestHeaders.Add("Auth0Session", App.userSession.SessionId);
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Add("SecureKey", "");
                    }
                }
                oldApiPublic = false;
                // Every request asks for a JSON reply, whatever the API family.
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.Timeout = TimeSpan.FromSeconds(TimeOutSeconds);
                // Resets the shared value right after use so a raised timeout never carries over
                // to the next request.
                TimeOutSeconds = 32;

                HttpResponseMessage response;
                switch (methodtype)
                {
                    case HttpMethodType.Put:
                        var putcontent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
                        // Each branch throws HttpRequestException on a non-success status unless
                        // expectedStatusCode is true, in which case the error body is returned as
                        // text for the caller to inspect.
                        response = await client.PutAsync(servicePrefix + endPoint, putcontent).ConfigureAwait(false);
                        // expectedStatusCode of true hides the 401 Unauthorized messages.  It effectively changes the behavior of this method to allow errors.
                        if (!expectedStatusCode)
                            response.EnsureSuccessStatusCode();
                        break;
                    case HttpMethodType.Delete:
                        // The DELETE is sent without a body, whatever content was passed in.
                        response = await client.DeleteAsync(servicePrefix + endPoint).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            response.EnsureSuccessStatusCode();
                        break;
                    case HttpMethodType.Post:
                        var postcontent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
                        response = await client.PostAsync(servicePrefix + endPoint, postcontent).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            response.EnsureSuccessStatusCode();
                        break;
                    default:
                        // Get, Head, Options and Trace all land here and are sent as GET.
                        response = await client.GetAsync(servicePrefix + endPoint).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            response.EnsureSuccessStatusCode();
                        break;
                }

                // The body is returned as raw text; every caller does its own JSON parsing.
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts the serialized adjustment to the new API and returns the raw reply text unparsed.
        /// </summary>
        public async static Task<string> UpdateStockLevelsAsync(StockAdjustment sai)
        {
            string content = JsonConvert.SerializeObject(sai);
            return await RequestAsync("/cycle-counts/adjustments/", HttpMethodType.Post, false, true, content).ConfigureAwait(false);
        }

        /// <summary>
        /// Declared as Task of object, but the value is the raw reply string of the PUT.
        /// </summary>
        public async static Task<object> MoveInventoryAsync(MoveInventoryModel moveInventoryModel)
        {
            string content = JsonConvert.SerializeObject(moveInventoryModel);
            return await RequestAsync("/inventory/move", HttpMethodType.Put, false, true, content).ConfigureAwait(false);

        }
        /// <summary>
        /// Asks for one page at 100 per page only to read meta.totalPages from the reply; a reply
        /// without that field makes the indexer throw.
        /// </summary>
        private async static Task<int> GetInventoryPageCount(int invLocationId, int warehouseId)
        {
            string getAllPageResponse = await RequestAsync($"/inventory/items?perPage=100&warehouseId={warehouseId}&locationId={invLocationId}", HttpMethodType.Get, false, true).ConfigureAwait(false);

            JObject paginationMetaData = JsonConvert.DeserializeObject(getAllPageResponse) as JObject;
            int totalPages = paginationMetaData["meta"]["totalPages"].Value<int>();
            return totalPages;
        }

        /// <summary>
        /// Replaces the local beta stock table with a fresh copy per warehouse; a failed delete is
        /// ignored so the download still runs.
        /// </summary>
        public async static Task GetInventoryOld()
        {
            List<Data.Warehouse> warehouses = WarehouseDataAccess.GetWarehouses();

            try
            {
                StockInvItemsDataAccess.DeleteStockItemsBeta();
            }
            catch (Exception)
            {
            }
            // Warehouses are fetched one after another; an OfflineException partway through leaves
            // only the warehouses already saved.
            foreach (Data.Warehouse warehouse in warehouses)
            {
                string response = await RequestAsync(string.Format("/inventory?warehouse_id={0}&view_mode=all", warehouse.whid), HttpMethodType.Get).ConfigureAwait(false);
                OfflineManager.SaveStockInvItemsOfflineBeta(JsonConvert.DeserializeObject<List<InventoryItem>>(response), warehouse.whid);
            }
        }
        /// <summary>
        /// Uses the signed-in user's warehouse for the query and stamps it, with the last company
        /// id, onto every returned item.
        /// </summary>
        public async static Task<List<InvItemsRestObject>> GetInventoryForWarehouseLocationId(int locationId)
        {
            var response = await RequestAsync(string.Format("/inventory/{0}?warehouseId={1}", locationId, App.LoggedInUser.whid), HttpMethodType.Get);
            var invItems = JsonConvert.DeserializeObject<List<InvItemsRestObject>>(response);
            foreach (var invItem in invItems)
            {
                invItem.companyid = App.Settings.lastcompanyid;
                invItem.warehouseId = App.LoggedInUser.whid;
                // Each item gets its own MoveInventoryItem built from itself; the filter below
                // reads the item master id through this object.
                invItem.moveItemObj = new MoveInventoryItem(invItem);
                // Null upc and category become empty strings, so later code can compare or search
                // them without null checks.
                invItem.upc = invItem.upc ?? String.Empty;
                invItem.category = invItem.category ?? String.Empty;
            }

            List<int> restrictedCategories =
                ItemMasterDataAccess.GetRestrictedItemMasterIdsForLoggedInUser();
            invItems.RemoveAll(item =>
                restrictedCategories.Contains(item.moveItemObj.itemMaster.imasterid) == false);

            return invItems;
        }
        /// <summary>
        /// Makes one serial request per location per warehouse, in sequence, so the number of calls
        /// equals the number of local locations across all warehouses.
        /// </summary>
        public async static Task GetInventory()
        {
            List<Data.Warehouse> warehouses = WarehouseDataAccess.GetWarehouses();
            int totalLocations = LocationDataAccess.TotalLocations();
            foreach (Data.Warehouse warehouse in warehouses)
            {
                List<InvLocation> invLocations = LocationDataAccess.GetLocationsForWarehouse(warehouse.whid);
                foreach (var invLocation in invLocations)
                    await GetSerialInventory(invLocation.ilid, warehouse.whid).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Reads the serial list from the inventory property of the parsed reply and saves it
        /// against this location and warehouse.
        /// </summary>
        private async static Task GetSerialInventory(int invLocationId, int warehouseId)
        {
            var response = await RequestAsync(string.Format("/inventory/serials?warehouseId={0}&locationId={1}", warehouseId, invLocationId), HttpMethodType.Get, false, true).ConfigureAwait(false);
            
            OfflineManager.SaveInvItemSerialsOffline(JsonConvert.DeserializeObject<InvItemsRestObjectList>(response).inventory, invLocationId, warehouseId);
        }

        /// <summary>
        /// Delegates to GetInventoryOld, the per-warehouse download through the old API.
        /// </summary>
        public async static Task GetInventoryAsync()
        {
            await GetInventoryOld();
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", so the query reads like includeAllocation=False;
        /// status is put into the URL as given.
        /// </summary>
        public async static Task<List<CustomerOrder>> GetCustomerOrdersAsync(string status, bool includeAllocation = false, bool includeItems = false, bool includeAllWarehouses = false)
        {
            string response = await RequestAsync("/customerorders?status=" + status + "&includeAllocation=" + includeAllocation.ToString() + "&includeItems=" + includeItems.ToString() + "&includeAllWarehouses=" + includeAllWarehouses.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<CustomerOrder>>(response);

        }
        /// <summary>
        /// Reads only the Count field of the reply.
        /// </summary>
        public async static Task<int> GetCustomerOrdersCountAsync(string status, bool partiallyAllocated = false)
        {
            string response = await RequestAsync("/customerorders/count?status=" + status + "&partiallyAllocated=" + partiallyAllocated.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<RestCount>(response).Count;
        }
        public async static Task<CustomerOrder> GetCustomerOrderByIdAsync(int id)
        {
            string response = await RequestAsync("/customerorders/" + id.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CustomerOrder>(response);
        }
        /// <summary>
        /// GET on the claim path reads who holds the claim; PUT sets it and DELETE clears it.
        /// </summary>
        public async static Task<UserMini> GetPickClaimCustomerOrderByIdAsync(int id)
        {
            string response = await RequestAsync("/customerorders/" + id.ToString() + "/claim", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        /// <summary>
        /// Loads the local user for userid so that user's securekey and mobiletoken go in the body,
        /// nested a second time under User.
        /// </summary>
        public async static Task<UserMini> ClaimCustomerOrderByIdAsync(int id, int userid = 0)
        {
            Data.User user = UserDataAccess.GetUser(userid);
            string content = JsonConvert.SerializeObject(new
            {
                userId = userid,
                User = new { userId = userid, securekey = user.securekey, mobiletoken = user.mobiletoken }
            });
            string response = null;
            response = await RequestAsync("/customerorders/" + id.ToString() + "/claim", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        public async static Task<UserMini> UnClaimCustomerOrderByIdAysnc(int id)
        {
            string response = await RequestAsync("/customerorders/" + id.ToString() + "/claim", HttpMethodType.Delete).ConfigureAwait(false);

            return JsonConvert.DeserializeObject<UserMini>(response);
        }

        /// <summary>
        /// Reply is parsed into an OrderCount for this one order.
        /// </summary>
        public async static Task<OrderCount> GetCustomerOrderCountsByIdAsync(int id)
        {
            string response = await RequestAsync("/customerorders/" + id.ToString() + "/counts", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<OrderCount>(response);
        }
        public async static Task<List<CustomerOrderItem>> GetCustomerOrderItemsByIdAsync(int id)
        {
            string response = await RequestAsync("/customerorders/" + id.ToString() + "/items", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<CustomerOrderItem>>(response);
        }

        /// <summary>
        /// Sorted by location name so picking follows location order; a null Location on any entry
        /// makes the sort throw.
        /// </summary>
        public async static Task<List<CustomerOrderItemAllocation>> GetCustomerOrderAllocationByIdAsync(int id)
        {
            string response = await RequestAsync("/customerorders/" + id.ToString() + "/items/pick", HttpMethodType.Get).ConfigureAwait(false);
            List<CustomerOrderItemAllocation> itemAllocations = JsonConvert.DeserializeObject<List<CustomerOrderItemAllocation>>(response);
            
            itemAllocations = itemAllocations.OrderBy(orderedItem => orderedItem.Location.Name).ToList();

            // Local item masters supply the five user fields the server reply leaves out; items
            // without a local match keep their own values.
            List<Data.ItemMaster> itemMasters = ItemMasterDataAccess.GetItemMasters(true);
            foreach (CustomerOrderItemAllocation item in itemAllocations)
            {
                Data.ItemMaster iMaster = itemMasters.Find(iMaster => iMaster.imasterid == item.ItemMaster.IMasterId);
                if (iMaster != null)
                { 
                    item.Userfield1 = iMaster.userfield1;
                    item.Userfield2 = iMaster.userfield2;
                    item.Userfield3 = iMaster.userfield3;
                    item.Userfield4 = iMaster.userfield4;
                    item.Userfield5 = iMaster.userfield5;
                }
                // Line quantity is what has been picked plus what is still allocated, for example
                // 2 picked and 3 allocated give 5.
                item.LineItemQuantity = item.PickedQuantity + item.AllocatedQuantity;
            }
            return itemAllocations;
        }

        /// <summary>
        /// Sends the pick lines as a JSON array and returns the allocation list as the server sends
        /// it, without the sorting or enrichment done in GetCustomerOrderAllocationByIdAsync.
        /// </summary>
        public async static Task<List<CustomerOrderItemAllocation>> PickCustomerOrderByIdAsync(int id, List<CustomerOrderItemPick> items)
        {
            string content = JsonConvert.SerializeObject(items);
            string response = await RequestAsync("/customerorders/" + id.ToString() + "/items/pick", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<CustomerOrderItemAllocation>>(response);
        }

        /// <summary>
        /// Same query shape as GetCustomerOrdersAsync, but against the transfer order endpoint.
        /// </summary>
        public async static Task<List<TransferOrder>> GetTransferOrdersAsync(string status, bool includeAllocation = false, bool includeItems = false, bool includeAllWarehouses = false)
        {
            string response = await RequestAsync("/transferorders?status=" + status + "&includeAllocation=" + includeAllocation.ToString() + "&includeItems=" + includeItems.ToString() + "&includeAllWarehouses=" + includeAllWarehouses.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<TransferOrder>>(response);

        }
        public async static Task<int> GetTransferOrdersCountAysnc(string status, bool partiallyAllocated = false)
        {
            string response = await RequestAsync("/transferorders/count?status=" + status + "&partiallyAllocated=" + partiallyAllocated.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<RestCount>(response).Count;
        }
        public async static Task<TransferOrder> GetTransferOrderByIdAsync(int id)
        {
            string response = await RequestAsync("/transferorders/" + id.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TransferOrder>(response);
        }

        public async static Task<UserMini> GetPickClaimTransferOrderByIdAsync(int id)
        {
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/claim", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        /// <summary>
        /// Same body shape as ClaimCustomerOrderByIdAsync: the local user's keys are sent along
        /// with the id.
        /// </summary>
        public async static Task<UserMini> ClaimTransferOrderByIdAsync(int id, int userid = 0)
        {
            Data.User user = UserDataAccess.GetUser(userid);
            string content = JsonConvert.SerializeObject(new
            {
                userId = userid,
                User = new { userId = userid, securekey = user.securekey, mobiletoken = user.mobiletoken }
            });
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/claim", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        public async static Task<UserMini> UnClaimTransferorderByIdAsync(int id)
        {
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/claim", HttpMethodType.Delete).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        public async static Task<OrderCount> GetTransferOrderCountsByIdAsync(int id)
        {
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/counts", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<OrderCount>(response);
        }
        public async static Task<List<TransferOrderItem>> GetTransferOrderItemsByIdAsync(int id)
        {
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/items", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<TransferOrderItem>>(response);
        }
        /// <summary>
        /// Mirrors GetCustomerOrderAllocationByIdAsync for transfer orders: sorted by location
        /// name, user fields copied from local item masters, line quantity set to picked plus
        /// allocated.
        /// </summary>
        public async static Task<List<TransferOrderItemAllocation>> GetTransferOrderAllocationByIdAsync(int id)
        {
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/items/pick", HttpMethodType.Get).ConfigureAwait(false);
            List<TransferOrderItemAllocation> itemAllocations = JsonConvert.DeserializeObject<List<TransferOrderItemAllocation>>(response);
            itemAllocations = itemAllocations.OrderBy(orderedItem => orderedItem.Location.Name).ToList();

            List<Data.ItemMaster> itemMasters = ItemMasterDataAccess.GetItemMasters(true);
            foreach (TransferOrderItemAllocation item in itemAllocations)
            {
                Data.ItemMaster iMaster = itemMasters.Find(iMaster => iMaster.imasterid == item.ItemMaster.IMasterId);
                if (iMaster != null)
                {
                    item.Userfield1 = iMaster.userfield1;
                    item.Userfield2 = iMaster.userfield2;
                    item.Userfield3 = iMaster.userfield3;
                    item.Userfield4 = iMaster.userfield4;
                    item.Userfield5 = iMaster.userfield5;
                }
                item.LineItemQuantity = item.PickedQuantity + item.AllocatedQuantity;
            }
            return itemAllocations;
        }
        public async static Task<List<TransferOrderItemAllocation>> PickTransferOrderByIdAsync(int id, List<TransferOrderItemPick> items)
        {
            string content = JsonConvert.SerializeObject(items);
            string response = await RequestAsync("/transferorders/" + id.ToString() + "/items/pick", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<TransferOrderItemAllocation>>(response);
        }

        /// <summary>
        /// Reads the page count for open transfer orders at 100 per page from the new API; a reply
        /// that is not a JSON object, such as empty text, gives 0.
        /// </summary>
        public async static Task<int> GetTotalPagesForTransferOrderCount()
        {
            string response = await RequestAsync($"/transfer-orders/?open=true&perPage=100", HttpMethodType.Get, false, true).ConfigureAwait(false);

            JObject paginationResponseJson = JsonConvert.DeserializeObject(response) as JObject;
            int totalPages = 0;
            if (paginationResponseJson is not null)
                totalPages = paginationResponseJson["meta"]["totalPages"].Value<int>();
            return totalPages;
        }
        /// <summary>
        /// Pass the count from GetTotalPagesForTransferOrderCount as totalPages; a value of 0 makes
        /// the range empty, so no request is sent and an empty list comes back.
        /// </summary>
        public async static Task<List<TransferOrderReceive>> GetReceivableTransferOrders(int forWhid = 0, int totalPages = 1, bool includeShippedCount = true)
        {
            int[] pages = Enumerable.Range(1, totalPages).ToArray();
            // All pages are requested at once; Task.WhenAll keeps results in page order, so the
            // flattened list runs page 1 first. A page that parses to null adds nothing.
            List<TransferOrderReceive> transferReceiveOrders = (await Task.WhenAll(pages.Select(async page =>
            {
                // This API takes a lowercase flag, so the bool is lowered to "true" or "false".
                string response = await RequestAsync($"/transfer-orders/?open=true&perPage=100&page={page}&includeItemShippedCount={includeShippedCount.ToString().ToLower()}", HttpMethodType.Get, false, true).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<TransferOrderReceiveList>(response)?.TransferOrderReceives ?? new List<TransferOrderReceive>();
            }))).SelectMany(x => x).ToList();
            // With forWhid > 0 only orders whose destination warehouse has that id are kept; 0 or
            // less keeps all.
            if (forWhid > 0)
            {
                transferReceiveOrders.RemoveAll(o => o.DestinationWarehouse.WarehouseId != forWhid);
            }
            return transferReceiveOrders;
        }
        public async static Task<TransferOrder> ReceiveTransferOrder(List<TransferOrderItemReceiveExtra> toItems, int transferOrderId, int locationId, bool stageLocationId = false)
        {
            string content = null;
            // Converts each extended item into the smaller receive item the endpoint takes,
            // keeping list order.
            TransferOrderReceiveItem[] receiveItems = new TransferOrderReceiveItem[toItems.Count];

            TransferOrderItemReceiveExtra[] items = toItems.ToArray();
            for (int i = 0; i < toItems.Count; i++)
            {
                receiveItems[i] = new TransferOrderReceiveItem(items[i]);
            }
            // With stageLocationId the same location id is also sent as stagingLocationId.
            if (stageLocationId)
                content = JsonConvert.SerializeObject(new { locationId = locationId, stagingLocationId = locationId, items = receiveItems });
            else
                content = JsonConvert.SerializeObject(new { locationId = locationId, items = receiveItems });
            string response = await RequestAsync($"/transfer-orders/{transferOrderId}/receive", HttpMethodType.Put, false, true, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TransferOrder>(response);
        }

        /// <summary>
        /// Returns an empty TransferOrderResponse instead of throwing when the call fails, except
        /// for a resend of a saved request, which rethrows.
        /// </summary>
        public async static Task<TransferOrderResponse> CreateTransferOrderRequest(TransferOrderRequest request)
        {
            TransferOrderResponse order = new TransferOrderResponse();
            try
            {
                // With no online items only the header fields and offlineItems are sent; otherwise
                // the whole request object is serialized.
                string content = request.items == null || request.items.Count == 0 ?
                    JsonConvert.SerializeObject(new
                    {
                        originWarehouseId = request.originWarehouseId,
                        originWarehouseName = request.originWarehouseName,
                        destinationWarehouseId = request.destinationWarehouseId,
                        destinationWarehouseName = request.destinationWarehouseName,
                        requiredBy = request.requiredBy,
                        offlineItems = request.offlineItems,
                        notes = request.notes
                    }) :
                    JsonConvert.SerializeObject(request);
                string response = await RequestAsync("/transfer-orders/", HttpMethodType.Post, false, true, content).ConfigureAwait(false);
                order = JsonConvert.DeserializeObject<TransferOrderResponse>(response);
            }
            catch (OfflineException) 
            {
                if (request.OfflineRequestId > 0)
                    throw; // a request saved on the phone is resent: it stays saved until the server takes it
                // Only a request that has offline items is saved locally; one without them is
                // dropped and the empty response is returned.
                if (request.offlineItems != null && request.offlineItems.Count > 0)
                {
                    request.TransferOrderId = "--"; //Doing this so I don't have to send webservice offline status identifiers with webservice json conversion
                    try
                    {
                        TransferOrderRequestDataAccess.SaveTransferOrderRequest(request);
                    }
                    catch (Exception e)
                    {
                        await App.ReportException(e, "Failed To Save Order Offline");
                    }
                }
            }
            catch (Exception e) 
            {
                // Other failures of a resend also rethrow, so the caller keeps the saved copy; a
                // new request is only reported.
                if (request.OfflineRequestId > 0)
                    throw;
                await App.ReportException(e, "Failed To save order");
            };
            return order;
        }
        /// <summary>
        /// offlineItemsForCatch is used only on the offline path; a failure anywhere in that path
        /// is reported, not thrown.
        /// </summary>
        public async static Task<TransferOrderResponse> EditTransferOrderRequest(TransferOrderReceiveOffline order, List<TransferOrderRequestItem> items = null, List<OfflineTransferOrderRequestItems> offlineItemsForCatch = null)
        {
            TransferOrderResponse orderResponse = new TransferOrderResponse();
            try
            {
                string content = JsonConvert.SerializeObject(new TransferOrderRequest
                {
                    originWarehouseId = order.OriginWarehouseId,
                    originWarehouseName = order.OriginWarehouseName,
                    destinationWarehouseId = order.DestinationWarehouseId,
                    destinationWarehouseName = order.DestinationWarehouseName,
                    requiredBy = DateTime.Parse(order.RequiredBy.ToString()),
                    items = items,
                    notes = order.Notes,
                });
                // expectedStatusCode is true so a refused edit returns its error body rather than
                // throwing; the check below tells success from error.
                string response = await RequestAsync($"/transfer-orders/{order.TransferOrderId}", HttpMethodType.Put, true, true, content);
                orderResponse = JsonConvert.DeserializeObject<TransferOrderResponse>(response);
                // An id of 0 or less means the body was not an order, so it is read again as an
                // ErrorResponse and turned into an ApiException.
                if (orderResponse.TransferOrderId <= 0)
                {
                    var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(response);
                    throw new ApiException(errorResponse.Message, errorResponse.Code, errorResponse.Parameter);
                }
            }
            catch (OfflineException)
            {
                // Offline edits go into the local receive tables: the order header is updated,
                // then each edited line either updates the matching saved line's quantity or is
                // saved as a new line.
                List<TransferOrderItemReceiveExtra> savedOfflineTransferOrderRequestItems = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(App.Settings.lastcompanyid, order.OfflineTransferOrderReceiveId);
                TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(order);
                try
                {
                    foreach (var item in offlineItemsForCatch)
                    {
                        // Lines are matched on the offline item id, so a line added during this
                        // edit has no match and takes the save branch.
                        TransferOrderItemReceiveExtra itemExsistsOffline = savedOfflineTransferOrderRequestItems.Find((i) => { return i.OfflineTransferOrderItemId == item.offlineTransferOrderRequestItemId; });
                        if (itemExsistsOffline != null)
                        {
                            TransferOrderItemReceiveOffline requestItem = TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, order.OfflineTransferOrderReceiveId, itemExsistsOffline.OfflineTransferOrderItemId);
                            requestItem.Quantity = (float)item.requestCount;
                            TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(requestItem);
                        }else{
                            TransferOrderReceiveDataAccess.SaveTransferOrderItemReceive(new TransferOrderItemReceiveExtra()
                            {
                                Quantity = (float)item.requestCount,
                                ItemId = item.imasterid,
                                Sku = item.sku
                            }, order.OfflineTransferOrderReceiveId);
                        }
                    }
                    // Records that this offline order has a pending edit, with isCancelEdit false,
                    // so it can be sent once a connection returns.
                    TransferOrderRequestDataAccess.SaveEditedTransferOrderRequest(new EditedOfflineTransferOrderRequest
                    {
                        companyId = App.Settings.lastcompanyid,
                        offlineTransferOrderId = order.OfflineTransferOrderReceiveId,
                        isCancelEdit = false
                    });
                }
                catch (Exception e)
                {
                    await App.ReportException(e, "Failed To Save Edited Transer Order Request");
                }
            }
            catch (ApiException)
            {
                throw; // the server refused the edit: the caller tells the user
            }
            catch (Exception e)
            {
                await App.ReportException(e, "Failed To Save Edited Transer Order Request");
            }

            return orderResponse;
        }
        /// <summary>
        /// Unlike EditTransferOrderRequest this has no offline handling, so an OfflineException
        /// reaches the caller.
        /// </summary>
        public async static Task<TransferOrderResponse> CancelTransferOrders(int transferOrderId, EditedOfflineTransferOrderRequest edit)
        {
            // The body carries only the user's id and name taken from the edit record.
            var content = JsonConvert.SerializeObject(new
            {
                user = new
                {
                    id = edit.userId,
                    userName = edit.userName,
                },
            });
            TransferOrderResponse orderResponse = new TransferOrderResponse();
            string response = await RequestAsync($"/transfer-orders/{transferOrderId}/cancel", HttpMethodType.Put, true, true, content);
            orderResponse = JsonConvert.DeserializeObject<TransferOrderResponse>(response);
            // Same test as in EditTransferOrderRequest: no positive order id means the body is an
            // error, thrown as ApiException.
            if (orderResponse.TransferOrderId <= 0)
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(response);
                throw new ApiException(errorResponse.Message, errorResponse.Code, errorResponse.Parameter);
            }
            return orderResponse;
        }

        #region New Order Stuffs
        /// <summary>
        /// Both requests are started before either is awaited, so they run at the same time.
        /// </summary>
        public async static Task<List<Order>> GetOrdersAysnc(string status, bool includeAllocation = false, bool includeItems = false, bool includeAllWarehouses = false)
        {
            var customerOrdersTask = GetCustomerOrdersAsync(status, includeAllocation, includeItems, includeAllWarehouses);
            var transferOrdersTask = GetTransferOrdersAsync(status, includeAllocation, includeItems, includeAllWarehouses);
            List<CustomerOrder> customerOrders = await customerOrdersTask;
            List<TransferOrder> transferOrders = await transferOrdersTask;
            // Transfer orders are added before customer orders; a null list on either side counts
            // as empty.
            List<Order> orders = new List<Order>();
            if (transferOrders == null)
                transferOrders = new List<TransferOrder>();
            foreach (TransferOrder order in transferOrders)
                orders.Add(new Order(order));
            foreach (CustomerOrder order in customerOrders ?? new List<CustomerOrder>())
                orders.Add(new Order(order));
            return orders;
        }
        /// <summary>
        /// Gets total count of customer order count and transfer order counts.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public async static Task<int> GetOrdersCountAsync(string status)
        {
            try
            {
                // The two counts are fetched one after the other; if either call is offline the
                // whole total comes from the local count.
                int customerOrdersCount = await GetCustomerOrdersCountAsync(status).ConfigureAwait(false);
                int transferOrdersCount = await GetTransferOrdersCountAysnc(status).ConfigureAwait(false);
                return customerOrdersCount + transferOrdersCount;
            }
            catch (OfflineException)
            {
                return OfflineManager.GetOrdersCount();
            }
        }
        /// <summary>
        /// A positive customer order id wins; the transfer order id is used only when the customer
        /// id is 0 or less.
        /// </summary>
        public async static Task<OrderCount> GetOrderCountsByIdAsync(int customerOrderId, int transferOrderId)
        {
            OrderCount orderCount;
            if (customerOrderId > 0)
                orderCount = await GetCustomerOrderCountsByIdAsync(customerOrderId).ConfigureAwait(false);
            else
                orderCount = await GetTransferOrderCountsByIdAsync(transferOrderId).ConfigureAwait(false);
            return orderCount;
        }
        #endregion

        #region Cycle Count new Api
        /// <summary>
        /// Reads the cycle count list from the CycleCounts property of the parsed CCList.
        /// </summary>
        public async static Task<List<CycleCountNewRest>> GetCycleCountsNewApiAsync(bool completed = false, bool expectedStatusCode = false)
        {
            string response = await RequestAsync("/cycle-counts/?type=normal", HttpMethodType.Get, expectedStatusCode, useNewApi:true).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CCList>(response).CycleCounts;
        }
        #endregion

        #region CycleCount
        /// <summary>
        /// With expectedStatusCode the reply is never parsed as a list: text containing "401" gives
        /// an empty list and anything else gives null.
        /// </summary>
        public async static Task<List<CycleCount>> GetCycleCountsAsync(bool expectedStatusCode = false, bool includeLocations = false)
        {
            string response = await RequestAsync("/cyclecounts/?includeLocations=" + includeLocations.ToString(), HttpMethodType.Get, expectedStatusCode).ConfigureAwait(false);
            if (expectedStatusCode)
            {
                if (JsonConvert.DeserializeObject(response).ToString().Contains("401"))
                {
                    return new List<CycleCount>();
                }
                else
                {
                    return null;
                }
            }
            return JsonConvert.DeserializeObject<List<CycleCount>>(response);
        }

        /// <summary>
        /// "ZENMOBILE" is sent as the input value, as in the other cycle count writes below.
        /// </summary>
        public async static Task<CycleCount> CreateCycleCount(List<int> locationIds, int claimerId)
        {
            string content = JsonConvert.SerializeObject(new { locationIds = locationIds.ToArray(), claimerId = claimerId, input = "ZENMOBILE" });
            string response = await RequestAsync("/cyclecounts/", HttpMethodType.Post, content: content);
            return JsonConvert.DeserializeObject<CycleCount>(response);
        }
        /// <summary>
        /// Falls back to the local count when offline, so the caller gets a number either way.
        /// </summary>
        public async static Task<int> GetCycleCountsCountAsync()
        {
            try
            {
                string response = await RequestAsync("/cyclecounts/count", HttpMethodType.Get).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<RestCount>(response).Count;
            }
            catch (OfflineException)
            {
                return OfflineManager.GetCycleCountsCount();
            }
        }

        public async static Task<CycleCount> GetCycleCountByIdAsync(int id)
        {
            string response = await RequestAsync("/cyclecounts/" + id.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CycleCount>(response);
        }
        /// <summary>
        /// Same claim body as the order claims, built from the local user record for userid.
        /// </summary>
        public async static Task<UserMini> ClaimCycleCountAsync(int id, int userid = 0)
        {
            Data.User user = UserDataAccess.GetUser(userid);
            string content = JsonConvert.SerializeObject(new
            {
                userId = userid,
                User = new { userId = userid, securekey = user.securekey, mobiletoken = user.mobiletoken }
            });
            string response = null;
            response = await RequestAsync("/cyclecounts/" + id.ToString() + "/claim", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        public async static Task<UserMini> UnClaimCycleCountAsync(int id)
        {
            string response = await RequestAsync("/cyclecounts/" + id.ToString() + "/claim", HttpMethodType.Delete).ConfigureAwait(false);

            return JsonConvert.DeserializeObject<UserMini>(response);
        }
        /// <summary>
        /// Every location from the server is also written locally: one already saved offline gets
        /// the server data merged into its existing record, one not yet saved is stored as claimed.
        /// </summary>
        public async static Task<List<CycleCountLocation>> GetCycleCountLocationsByIdAsync(int id)
        {
            string response = await RequestAsync("/cyclecounts/" + id.ToString() + "/locations", HttpMethodType.Get).ConfigureAwait(false);
            List<CycleCountLocation> locations = JsonConvert.DeserializeObject<List<CycleCountLocation>>(response);
            foreach (var location in locations)
            {
                if (CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(location.CycleCountLocationId))
                {
                    OfflineCycleCountLocation offlineLoc = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocation(location.CycleCountLocationId, id);
                    offlineLoc = CycleCountLocationCountDataAccess.ConvertCycleCountLocationToOffline(location, offlineLoc);
                    CycleCountLocationCountDataAccess.UpdateOfflineCycleCountLocation(offlineLoc, location.Items);
                }
                else
                {
                    CycleCountLocationCountDataAccess.SaveClaimedCycleCountLocation(location);
                }
            }
            return locations;
        }
        public async static Task<CycleCountLocation> GetCycleCountLocationAsync(int ccid, int id)
        {
            string response = await RequestAsync("/cyclecounts/" + ccid.ToString() + "/locations/" + id.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CycleCountLocation>(response);
        }
        /// <summary>
        /// The reply body is read but not returned.
        /// </summary>
        public async static Task ProcessCycleCountLocationAsync(int ccid, int id, List<CycleCountItemCount> items)
        {
            string content = JsonConvert.SerializeObject(new { items = items, input = "ZENMOBILE" });
            await RequestAsync("/cyclecounts/" + ccid.ToString() + "/locations/" + id.ToString(), HttpMethodType.Put, false, false, content).ConfigureAwait(false);
        }

        public async static Task<CycleCount> UpdateNotifyEmailAsync(int ccid, string notifyEmail)
        {
            string content = JsonConvert.SerializeObject(new { notifyEmail = notifyEmail });
            string response = await RequestAsync("/cyclecounts/" + ccid.ToString() + "/notifyemail", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CycleCount>(response);

        }
        /// <summary>
        /// Returns the raw reply text.
        /// </summary>
        public async static Task<string> RemoveCycleCountLocationAsync(int ccid, int id)
        {
            string content = JsonConvert.SerializeObject(new { input = "ZENMOBILE" });
            string response = await RequestAsync("/cyclecounts/" + ccid.ToString() + "/locations/" + id.ToString(), HttpMethodType.Delete, false, false, content).ConfigureAwait(false);
            return response;
        }
        #endregion

        #region Items
        /// <summary>
        /// Page and per-page values are put into the query as given and the list is ordered by SKU.
        /// </summary>
        public async static Task<List<InvItemsRestObject>> GetItemsAsync(int Page = 0, int PerPage = 15)
        {
            string response = await RequestAsync("/items?&page=" + Page.ToString() + "&perpage=" + PerPage.ToString() + "&order_by=SKU", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<InvItemsRestObject>>(response);
        }
        #endregion

        #region Stock
        public async static Task<List<InventoryItemLocation>> GetItemLocationsAsync(int imasterid)
        {
            string response = await RequestAsync("/inventory/" + imasterid.ToString() + "/locations", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<InventoryItemLocation>>(response);
        }

        /// <summary>
        /// A reply that fails to parse is swallowed, leaving the empty list so the loop does
        /// nothing.
        /// </summary>
        public async static Task<List<InventoryStockAdjustItem>> GetItemLocationsSplitAsync(int imasterid)
        {
            string stockItemsResponse = await RequestAsync("/inventory/" + imasterid.ToString() + "/locations/split", HttpMethodType.Get).ConfigureAwait(false);
            List< InventoryStockAdjustItem> itemsFromApi = new List<InventoryStockAdjustItem>();
            try{
                itemsFromApi = JsonConvert.DeserializeObject<List<InventoryStockAdjustItem>>(stockItemsResponse);
            } catch (Exception e) { }
            foreach(var itemFromApi in itemsFromApi)
            {
                // Each server row is matched to a local InvItem by its server id so the caller
                // gets an OfflineInvItemId on every row.
                InvItem item = InventoryDataAccess.GetInvItemByInvItemId(itemFromApi.InvItemId);
                if(item == null)
                {
                    Data.ItemMaster master = ItemMasterDataAccess.GetItemMasterById(itemFromApi.IMasterId);
                    // A row with no local copy gets a temporary record (temp 1) in the user's
                    // warehouse, with delivered and stock quantity both set to the server's
                    // Expected value and price taken from the local item master.
                    item = new InvItem()
                    {
                        invitemid = itemFromApi.InvItemId,
                        whid = App.LoggedInUser.whid,
                        imasterid = itemFromApi.IMasterId,
                        deliveredquantity = itemFromApi.Expected,
                        datedelivered = DateTime.UtcNow,
                        expirydate = itemFromApi.ExpiryDate,
                        putaway = 1,
                        accepted = 1,
                        stockquantity = itemFromApi.Expected,
                        invlocationid = Convert.ToInt32(itemFromApi.LocationId),
                        targetlocationid =  Convert.ToInt32(itemFromApi.TargetLocationId),
                        purchasedprice = master.imasterprice,
                        lotnumber = itemFromApi.LotNumber,
                        picked = 0,
                        pickedbyuserid = 0,
                        datelost = DateTime.MinValue,
                        temp = 1
                    };
                    var offlineInvItemId = InventoryDataAccess.InsertNewInvItem(item);
                    itemFromApi.OfflineInvItemId = offlineInvItemId;
                }else{
                    // An existing local record just lends its offline id; nothing in it is
                    // updated.
                    itemFromApi.OfflineInvItemId = item.offlineinvitemid;
                }
            }

            return itemsFromApi;
        }
        #endregion

        #region Serial
        /// <summary>
        /// Groups serials by (item master id, location id); several response entries with the same
        /// pair are merged into one list.
        /// </summary>
        public async static Task<Dictionary<Tuple<int, int>, List<Serial>>> GetAvailableSerialsForCustomerOrder(int coid)
        {
            string response = await RequestAsync("/serials?customer_order=" + coid.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            List<AvailableSerials> availableSerialsResponses = JsonConvert.DeserializeObject<List<AvailableSerials>>(response);
            Dictionary<Tuple<int, int>, List<Serial>> availableSerials = new Dictionary<Tuple<int, int>, List<Serial>>();
            foreach (AvailableSerials avs in availableSerialsResponses)
            {
                // Tuple is compared by value, so equal id pairs find the same dictionary entry.
                Tuple<int, int> key = new Tuple<int, int>(avs.ItemMasterId, avs.LocationId);
                // The first entry's Serials list becomes the dictionary value itself, and later
                // entries with the same key are appended to that list.
                if (availableSerials.ContainsKey(key))
                    availableSerials[key].AddRange(avs.Serials);
                else
                    availableSerials.Add(key, avs.Serials);
            }
            return availableSerials;
        }

        /// <summary>
        /// Same grouping as GetAvailableSerialsForCustomerOrder, for a transfer order.
        /// </summary>
        public async static Task<Dictionary<Tuple<int, int>, List<Serial>>> GetAvailableSerialsForTransferOrder(int toid)
        {
            string response = await RequestAsync("/serials?transfer_order=" + toid.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            List<AvailableSerials> availableSerialsResponses = JsonConvert.DeserializeObject<List<AvailableSerials>>(response);
            Dictionary<Tuple<int, int>, List<Serial>> availableSerials = new Dictionary<Tuple<int, int>, List<Serial>>();
            foreach (AvailableSerials avs in availableSerialsResponses)
            {
                Tuple<int, int> key = new Tuple<int, int>(avs.ItemMasterId, avs.LocationId);
                if (availableSerials.ContainsKey(key))
                    availableSerials[key].AddRange(avs.Serials);
                else
                    availableSerials.Add(key, avs.Serials);
            }
            return availableSerials;
        }
        #endregion

        /// <summary>
        /// A PUT with an empty body on the old API; the raw reply is returned.
        /// </summary>
        public async static Task<string> ChangeWarehouse(int userId, int whid)
        {
            string response = await RequestAsync("/users/" + userId.ToString() + "/changewarehouse/" + whid.ToString(), HttpMethodType.Put).ConfigureAwait(false);
            return response;
        }

        //Get a jwt for a user through identity token
        public async static Task<ZenSessionResponse> ssoMobileLogin(string identityToken, string nonce)
        {
            var domain = App.Settings.webserviceurl.Split('.')[0].Split('/')[2];

            var url = $"api/auth/sso/mobile?subdomain={domain}&idToken={identityToken}&nonce={nonce}";
            try{
                // Sent as a public call with an empty prefix, so the relative url has no leading
                // slash.
                var response =
                    await RequestAsync(url, HttpMethodType.Get, false, false, "", true).ConfigureAwait(false);

                // Check if response is null, empty, or HTML content
                if (string.IsNullOrEmpty(response) || response.TrimStart().StartsWith("<"))
                {
                    // Up to the first 500 characters of the reply are reported at info level, and
                    // the caller gets an error object instead of an exception.
                    await App.ReportException(
                        new Exception($"HTML Response Received: {response?.Substring(0, Math.Min(response.Length, 500))}"), 
                        "SSO HTML Response", sentryLevel: SentryLevel.Info);
                    return new ZenSessionResponse() { Error = "Server returned an HTML error page instead of JSON data." };
                }

                return JsonConvert.DeserializeObject<ZenSessionResponse>(response);
            }
            catch (JsonReaderException jsonEx)
            {
                await App.ReportException(jsonEx, "SSO JSON Parse Error");
                return new ZenSessionResponse() { Error = "Invalid response format from authentication service." };
            }
            catch (Exception e)
            {
                await App.ReportException(e, "SSO Login Error");
                return new ZenSessionResponse() { Error = "Authentication failed. Please try again." };
            }
        }

        /// <summary>
        /// Credentials go in a PUT body to the public endpoint; unlike ssoMobileLogin, failures
        /// propagate to the caller.
        /// </summary>
        public async static Task<ZenSessionResponse> mobileLogin(string username, string password)
        {
            var content = JsonConvert.SerializeObject(new { username = username, password = password });
            var url = "api/auth/mobile";
            var response = await RequestAsync(url, HttpMethodType.Put, false, false, content, true).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<ZenSessionResponse>(response);
        }

        public async static Task<SSOStatus> GetSSOStatusForSubdomain()
        {
            // Same subdomain extraction as in ssoMobileLogin.
            var subdomain = App.Settings.webserviceurl.Split('.')[0].Split('/')[2];
            var response = await RequestAsync($"api/auth/sso/status?subdomain={subdomain}", HttpMethodType.Get, usePublicApi: true);
            return JsonConvert.DeserializeObject<SSOStatusResponse>(response).Status;
        }

        /// <summary>
        /// Sends the encoded database and its checksum with the session and warehouse ids; the
        /// reply is not used.
        /// </summary>
        public async static Task ProcessInvDb(string encodedDb, string checkSum)
        {
            
            var content = JsonConvert.SerializeObject(new
            {
                zd = new
                {
                    sessionId = App.userSession.SessionId,
                    meta = new
                    {
                        userId = App.userSession.UserId,
                        warehouseId = App.LoggedInUser.whid
                    }
                },
                db = encodedDb,
                checksum = checkSum,
                input = "ZENMOBILE"
            });
            var response = await RequestAsync("/receiving/process", HttpMethodType.Post, false, false, content);
        }

        /// <summary>
        /// The three local version numbers tell the server which databases the device already has.
        /// </summary>
        public async static Task<ZenDatabases> GetZenDatabases()
        {
            var sessionId = App.userSession.SessionId;
            int coreVersion = CoreDataAccess.GetVersion();
            int inventoryVersion = InventoryDataAccess.GetVersion();
            int referenceVersion = ReferenceDataAccess.GetVersion();
            // Raises the timeout to 300 seconds for this one request; ActualRequestAsync sets it
            // back to 32.
            TimeOutSeconds = 300;
            // usePublicApi with oldApiPublic sends the request under "services/rest" with the
            // session header instead of a SecureKey.
            var response = await RequestAsync($"/users/dbs?sessionId={sessionId}&coreversion={coreVersion}&inventoryversion={inventoryVersion}&referenceversion={referenceVersion}", HttpMethodType.Get, false, false, "", true, true);
            try
            {
                // Only a parse failure is caught and returns null; a failed request propagates to
                // the caller.
                return JsonConvert.DeserializeObject<ZenDatabases>(response);
            }
            catch(Exception e)
            {
                var message = e.Message;
                await App.ReportException(e, sentryLevel: SentryLevel.Info);
            }
            return null;
        }

        /// <summary>
        /// Sends started and completed messages through WeakReferenceMessenger so a listener can
        /// show download progress.
        /// </summary>
        public async static Task<ZenDatabases> GetReferenceDb(bool getNext = false)
        {
            var sessionId = App.userSession.SessionId;
            int referenceVersion = ReferenceDataAccess.GetVersion();
            TimeOutSeconds = 300;
            var watch = Stopwatch.StartNew();

            WeakReferenceMessenger.Default.Send(new SimpleMessage("Reference database download started"));
            string dbs = "";
            try
            {
                // A failed download is swallowed here and leaves dbs empty; only a parse failure
                // below is reported, with the elapsed seconds.
                dbs = await RequestAsync($"/users/referencedb?sessionId={sessionId}&referenceversion={referenceVersion}&getNext={getNext}", HttpMethodType.Get, false, false, "", true, true);
            }
            catch (Exception)
            {
            }
            try
            {
                // The completed message is sent before parsing, so on a parse failure it is sent a
                // second time below.
                WeakReferenceMessenger.Default.Send(new SimpleMessage("Reference database download completed"));
                return JsonConvert.DeserializeObject<ZenDatabases>(dbs);
            }
            catch (Exception e)
            {
                var message = e.Message;
                watch.Stop();
                var seconds = watch.Elapsed.TotalSeconds;
                await App.ReportException(e, "Reference Database Error", seconds);
            }
            WeakReferenceMessenger.Default.Send(new SimpleMessage("Reference database download completed"));
            watch.Stop();
            return null;
        }

        /// <summary>
        /// Same flow as GetReferenceDb for the inventory database: 300-second timeout, progress
        /// messages, download errors swallowed, parse errors reported with elapsed time and
        /// returned as null.
        /// </summary>
        public async static Task<ZenDatabases> GetInventoryDb(bool getNext = false)
        {
            var sessionId = App.userSession.SessionId;
            int inventoryVersion = InventoryDataAccess.GetVersion();
            TimeOutSeconds = 300;
            WeakReferenceMessenger.Default.Send(new SimpleMessage("Inventory download started"));
            var watch = Stopwatch.StartNew();

            string dbs = "";
            try
            {
                dbs = await RequestAsync($"/users/inventorydb?sessionId={sessionId}&inventoryversion={inventoryVersion}&getNext={getNext}", HttpMethodType.Get, false, false, "", true, true);
            }catch (Exception)
            {
            }
            try
            {
                WeakReferenceMessenger.Default.Send(new SimpleMessage("Inventory download completed"));
                return JsonConvert.DeserializeObject<ZenDatabases>(dbs);
            }catch(Exception e)
            {
                var message = e.Message;
                watch.Stop();
                var seconds = watch.Elapsed.TotalSeconds;
                await App.ReportException(e, "Inventory Database Error", seconds);
            }
            watch.Stop();

            WeakReferenceMessenger.Default.Send(new SimpleMessage("Inventory download completed"));
            return null;
        }

        /// <summary>
        /// Same flow as GetReferenceDb for the core database, keyed by the local core version.
        /// </summary>
        public async static Task<ZenDatabases> GetCoreDb(bool getNext = false)
        {
            var sessionId = App.userSession.SessionId;
            int coreVersion = CoreDataAccess.GetVersion();
            TimeOutSeconds = 300;
            WeakReferenceMessenger.Default.Send(new SimpleMessage("Core download started"));
            var watch = Stopwatch.StartNew();
            string dbs = "";
            try
            {
                dbs = await RequestAsync($"/users/coredb?sessionId={sessionId}&coreversion={coreVersion}&getNext={getNext}", HttpMethodType.Get, false, false, "", true, true);
            }
            catch (Exception)
            {
            }
            try
            {
                WeakReferenceMessenger.Default.Send(new SimpleMessage("Core download completed"));
                return JsonConvert.DeserializeObject<ZenDatabases>(dbs);
            }
            catch (Exception e)
            {
                var message = e.Message;
                watch.Stop();
                var seconds = watch.Elapsed.TotalSeconds;
                await App.ReportException(e, "Core Database Error", seconds);
            }
            watch.Stop();
            WeakReferenceMessenger.Default.Send(new SimpleMessage("Core download completed"));
            return null;

        }
    }
}
