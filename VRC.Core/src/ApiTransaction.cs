/*
 * Reads a user's token transactions from "economy/transactions/" as GET query data. There are two
 * entry points. ApiPagedTransactions.FetchTransactions returns one model holding a page of
 * transactions plus the total count, and asks for metadata. ApiTransaction.FetchList returns the
 * transactions alone as a list. Both build the same filter, sort, type and order parameters from
 * the enums declared in ApiTransaction. Both log failures before calling the error callback, and
 * both request a cache lifetime of 60.
 */
namespace VRC.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BestHTTP;
    using Token = BestHTTP.JSON.Json.Token;

    /// <summary>
    /// One page of results: the transactions in this page and the server's total count, used to
    /// work out further pages.
    /// </summary>
    public class ApiPagedTransactions : ApiModel
    {
        [ApiField(name = "transactions")]
        public List<ApiTransaction> Transactions { get; set; }

        [ApiField(name = "totalCount")]
        public int TotalCount { get; set; }

        /// <summary>
        /// number is the page size and offset the number of entries skipped, so page 3 of 10 uses
        /// number 10 and offset 20.
        /// </summary>
        public static void FetchTransactions(Action<ApiPagedTransactions> successCallback, Action<string> errorCallback, int number = 10, int offset = 0,
                                             ApiTransaction.SortHeading heading = ApiTransaction.SortHeading.None,
                                             ApiTransaction.SortOrder order = ApiTransaction.SortOrder.Descending,
                                             ApiTransaction.TransactionType[] transactionTypes = null,
                                             string search = null, bool disableCache = true, string userId = null)
        {
            string requestUrl = "economy/transactions/";
            Dictionary<string, Token> data = new Dictionary<string, Token>();
            
            // Deposit takes priority and filters on the receiving user. Otherwise a list without
            // All filters on the sending user. A list holding All but not Deposit adds no user
            // filter. userId, when null, falls back to the current user's id.
            if (transactionTypes.Contains(ApiTransaction.TransactionType.Deposit))
            {
                data.Add("toUserId", userId ?? APIUser.CurrentUser.id);
            }
            else if (!transactionTypes.Contains(ApiTransaction.TransactionType.All))
            {
                data.Add("fromUserId", userId ?? APIUser.CurrentUser.id);
            }

            data.Add("n", number);
            data.Add("offset", offset);
            // This flag is sent only by the paged variant; FetchList omits it.
            data.Add("metadata", true);

            if (search != null)
            {
                data.Add("search", search);
            }

            // None sends no sort key; Date and any value not listed fall through to sorting by
            // "created_at".
            switch (heading)
            {
                case ApiTransaction.SortHeading.None:
                    break;
                case ApiTransaction.SortHeading.Name:
                    data.Add("sort", "name");
                    break;
                case ApiTransaction.SortHeading.Seller:
                    data.Add("sort", "sellerDisplayName");
                    break;
                case ApiTransaction.SortHeading.Amount:
                    data.Add("sort", "amountTokens");
                    break;
                case ApiTransaction.SortHeading.Date:
                default:
                    data.Add("sort", "created_at");
                    break;
            }

            // Maps each requested type to the server's names; Deposit expands to two names, so
            // [Purchase, Deposit] yields "purchases,sales,credits".
            List<string> types = new List<string>();
            foreach (ApiTransaction.TransactionType transactionType in transactionTypes)
            {
                switch (transactionType)
                {
                    case ApiTransaction.TransactionType.All:
                    {
                        types.Add("all");
                        break;
                    }
                    case ApiTransaction.TransactionType.Purchase:
                    {
                        types.Add("purchases");
                        break;
                    }
                    case ApiTransaction.TransactionType.Deposit:
                    {
                        types.Add("sales");
                        types.Add("credits");
                        break;
                    }
                    case ApiTransaction.TransactionType.Payout:
                    {
                        types.Add("payouts");
                        break;
                    }
                }
            }

            // With no mapped types the "type" key is left out entirely rather than sent empty.
            if (types.Count > 0)
            {
                data.Add("type", string.Join(",", types));
            }

            // Both enum values send an explicit order, so with the default Descending the key is
            // always present.
            if (order == ApiTransaction.SortOrder.Ascending)
            {
                data.Add("order", "ascending");
            }
            else if (order == ApiTransaction.SortOrder.Descending)
            {
                data.Add("order", "descending");
            }

            // The response is parsed as a single ApiPagedTransactions model, not a list, so the
            // total count arrives with the page.
            var container = new ApiModelContainer<ApiPagedTransactions>
                            {
                                OnSuccess = c =>
                                {
                                    successCallback?.Invoke(c.Model as ApiPagedTransactions);
                                },
                                OnError = c =>
                                {
                                    Logger.Log($"Could not fetch transactions. Error - {c.Error}");
                                    errorCallback?.Invoke(c.Error);
                                }
                            };

            // disableCache defaults to true here, so the 60 cache lifetime applies only when a
            // caller passes false.
            API.SendRequest(requestUrl, HTTPMethods.Get, container, data, disableCache: disableCache, cacheLifetime: 60);
        }
    }

    /// <summary>
    /// One ledger entry. The API's fromUserId and toUserId are exposed as SellerId and BuyerId.
    /// </summary>
    public class ApiTransaction : ApiModel
    {
        public enum SortHeading
        {
            None,
            Name,
            Date,
            Seller,
            Amount
        }

        public enum SortOrder
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Deposit selects incoming sales and credits and filters on the receiving user; All
        /// disables the user filter unless Deposit is also present.
        /// </summary>
        public enum TransactionType
        {
            All,
            Purchase,
            Deposit,
            Payout
        }

        [ApiField(required = true, name = "listingId")]
        public string ListingID { get; set; }

        [ApiField(required = true, name = "name")]
        public string Name { get; set; }

        [ApiField(required = true, name = "fromUserId")]
        public string SellerId { get; set; }

        [ApiField(required = true, name = "fromUserDisplayName")]
        public string FromUserDisplayName { get; set; }

        [ApiField(required = true, name = "sellerDisplayName")]
        public string SellerDisplayName { get; set; }

        [ApiField(required = true, name = "toUserId")]
        public string BuyerId { get; set; }

        [ApiField(required = true, name = "toUserDisplayName")]
        public string BuyerDisplayName { get; set; }

        [ApiField(required = true, name = "type")]
        public string Type { get; set; }

        [ApiField(required = false, name = "created_at")]
        public DateTime Date { get; set; }

        [ApiField(required = false, name = "amountTokens")]
        public int Amount { get; set; }

        [ApiField(required = false, name = "runningBalance")]
        public int RunningBalance { get; set; }

        [ApiField(required = true, name = "listingImageId")]
        public string ImageId { get; set; }

        /// <summary>
        /// Empty string when no image id is stored; otherwise the file API URL for the latest
        /// version of that image.
        /// </summary>
        public string TransactionImageUrl => string.IsNullOrEmpty(ImageId) ? string.Empty : ApiFile.GetFileApiURL(ImageId, ApiFile.FileVersion.latest);

        [ApiField(required = false, name = "purchaseId")]
        public string PurchaseId { get; set; }

        [ApiField(required = false, name = "tiliaRef")]
        public string TiliaRef { get; set; }

        /// <summary>
        /// Builds the same query as FetchTransactions, minus the metadata flag, and yields only the
        /// transactions with no total count.
        /// </summary>
        public static void FetchList(Action<IEnumerable<ApiTransaction>> successCallback, Action<string> errorCallback, int number = 10, int offset = 0,
                                     SortHeading heading = SortHeading.None, SortOrder order = SortOrder.Descending, TransactionType[] transactionTypes = null,
                                     bool disableCache = true, string userId = null)
        {
            string requestUrl = "economy/transactions/";
            Dictionary<string, Token> data = new Dictionary<string, Token>();

            // Same user filter rule as the paged fetch: Deposit filters by recipient, a list
            // without All filters by sender, and userId falls back to the current user.
            if (transactionTypes.Contains(TransactionType.Deposit))
            {
                data.Add("toUserId", userId ?? APIUser.CurrentUser.id);
            }
            else if (!transactionTypes.Contains(TransactionType.All))
            {
                data.Add("fromUserId", userId ?? APIUser.CurrentUser.id);
            }

            data.Add("n", number);
            data.Add("offset", offset);

            // None adds no sort key; Date and unlisted values sort by "created_at".
            switch (heading)
            {
                case SortHeading.None:
                    break;
                case SortHeading.Name:
                    data.Add("sort", "name");
                    break;
                case SortHeading.Seller:
                    data.Add("sort", "sellerDisplayName");
                    break;
                case SortHeading.Amount:
                    data.Add("sort", "amountTokens");
                    break;
                case SortHeading.Date:
                default:
                    data.Add("sort", "created_at");
                    break;
            }

            List<string> types = new List<string>();
            // Deposit adds both "sales" and "credits", so [Deposit, Payout] sends
            // "sales,credits,payouts".
            foreach (TransactionType transactionType in transactionTypes)
            {
                switch (transactionType)
                {
                    case TransactionType.All:
                        {
                            types.Add("all");
                            break;
                        }
                    case TransactionType.Purchase:
                        {
                            types.Add("purchases");
                            break;
                        }
                    case TransactionType.Deposit:
                        {
                            types.Add("sales");
                            types.Add("credits");
                            break;
                        }
                    case TransactionType.Payout:
                        {
                            types.Add("payouts");
                            break;
                        }
                }
            }

            if (types.Count > 0)
            {
                data.Add("type", string.Join(",", types));
            }

            // Either enum value sends an explicit "order" key.
            if (order == SortOrder.Ascending)
            {
                data.Add("order", "ascending");
            }
            else if (order == SortOrder.Descending)
            {
                data.Add("order", "descending");
            }

            // The response is parsed as a list container, and the callback receives its
            // ResponseModels.
            var container = new ApiModelListContainer<ApiTransaction>
            {
                OnSuccess = c =>
                {
                    successCallback?.Invoke((c as ApiModelListContainer<ApiTransaction>).ResponseModels);
                },
                OnError = c =>
                {
                    Logger.Log($"Could not fetch transactions. Error - {c.Error}");
                    errorCallback?.Invoke(c.Error);
                }
            };

            API.SendRequest(requestUrl, HTTPMethods.Get, container, data, disableCache: disableCache, cacheLifetime: 60);
        }
    }
}
