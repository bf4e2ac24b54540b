/*
 * Tests the economy API wrappers against a StandInServer seeded with JSON replies keyed by path,
 * or by method and path for posts. StandInServer.Call turns each wrapper's success and failure
 * callbacks into one awaited result. Each test then checks the parsed model and the recorded
 * request paths, queries or bodies. Wrappers read APIUser.CurrentUser into paths, queries and
 * bodies, so tests set it before calling and Dispose clears it afterwards. Once covers tests that
 * need a fresh server for each single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiServer;
using Security.Tests.Support;
using VRC.Core;
using VRC.Core.Services;
using Xunit;
using static BestHTTP.JSON.Json;

namespace Security.Tests
{
    /// <summary>
    /// Economy against the stand-in server: listings, purchases, subscriptions, transactions,
    /// licences, stores and their shelves, gifting and purchase status. Every purchase and licence
    /// here exists only because the test's seed holds it.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class EconomyTests : IDisposable
    {
        /// <summary>
        /// The listing has a null durationType, and its product has productType "listing"; the
        /// listings test expects these to read back as TimeInterval.Undefined and
        /// ProductType.unknown.
        /// </summary>
        const string Listing = """
            {"id": "lst_1", "displayName": "Hat", "priceTokens": 300, "durationType": null, "listingType": "unknown",
             "products": [{"id": "prod_1", "displayName": "Hat", "productType": "listing", "durationType": "forevers"}]}
            """;

        /// <summary>
        /// The purchase has quantity 2 and a null purchaseDurationType; the purchase test still
        /// expects TimeInterval.Forevers, unlike the Undefined that the Listing seed's null gives.
        /// </summary>
        const string Purchase = """
            {"purchaseId": "pur_1", "listingId": "lst_1", "listingDisplayName": "Hat", "sellerId": "usr_9", "sellerDisplayName": "Sam",
             "buyerId": "usr_1", "buyerDisplayName": "Ann", "purchaseQuantity": 2, "purchaseDate": "2024-05-01T10:00:00Z",
             "purchaseDurationType": null, "products": [{"id": "prod_1", "displayName": "Hat"}]}
            """;

        /// <summary>
        /// fromUserId is the seller (usr_9) and toUserId the buyer (usr_1); listingImageId file_9
        /// is expected back as API.BaseUrl + "file/file_9".
        /// </summary>
        const string Transaction = """
            {"listingId": "lst_1", "name": "Hat", "fromUserId": "usr_9", "fromUserDisplayName": "Sam", "sellerDisplayName": "Sam",
             "toUserId": "usr_1", "toUserDisplayName": "Ann", "type": "purchase", "amountTokens": 300, "listingImageId": "file_9"}
            """;

        /// <summary>
        /// forType "avatar" is expected as LicenseType.Avatar, and productType "listing" as
        /// ProductType.unknown, the same as in the Listing seed.
        /// </summary>
        const string License = """
            {"licenseId": "lic_1", "ownerId": "usr_1", "ownerDisplayName": "Ann", "licenseHolderId": "usr_1", "licenseHolderDisplayName": "Ann",
             "forType": "avatar", "forId": "avtr_1", "productId": "prod_1", "productType": "listing", "isActive": true,
             "untilDate": "2025-01-01T00:00:00Z", "isCurrent": true}
            """;

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so clearing
        /// CurrentUser here stops one test's signed-in user from reaching the next; the
        /// own-listings checks depend on starting with no user.
        /// </summary>
        public void Dispose() => APIUser.CurrentUser = null;

        /// <summary>
        /// Starts a server with the seed, runs one call through it and gives back the result and
        /// the only request the server got (null when none was sent).
        /// </summary>
        static async Task<(T, ServerRequest)> Once<T>(string seed, Action<Action<T>> send)
        {
            // The server is disposed when Once returns, so its requests are read first;
            // SingleOrDefault throws on two or more requests, which limits Once to calls that send
            // at most one.
            using var server = new StandInServer(seed);
            var result = await StandInServer.Call(send);
            return (result, server.Requests.SingleOrDefault());
        }

        /// <summary>
        /// Compares queries in unescaped form, so expected strings can hold commas such as
        /// "type=sales,credits" as they read.
        /// </summary>
        static string Query(ServerRequest request) => Uri.UnescapeDataString(request.Query);

        [Fact]
        public async Task ListingsAreFetchedHydratedAndOwnOnesOnlyForASignedInUser()
        {
            using var server = new StandInServer($$"""
                {"listing/lst_1": {{Listing}}, "user/usr_1/listings": [{{Listing}}], "user/usr_1/products": [{"id": "prod_1", "displayName": "Hat"}]}
                """);

            // The worldId argument is appended after hydrate=true, as the first expected request
            // shows.
            var listing = await StandInServer.Call<ApiProduct>(done => ApiProduct.FetchListing("lst_1", done, _ => done(null), "wrld_1"));
            var full = await StandInServer.Call<ApiProduct>(done => ApiProduct.FetchFullListing("lst_1", done, _ => done(null)));
            // The callbacks are swapped here, with done as the failure callback, so the refusal
            // message for a missing user becomes the string result.
            var noListings = await StandInServer.Call<string>(done => ApiProduct.FetchOwnListings(_ => done(null), done));
            var noProducts = await StandInServer.Call<string>(done => ApiProduct.FetchOwnProducts(_ => done(null), done));
            // From here the user id goes into the request path, as in user/usr_1/listings.
            APIUser.CurrentUser = new APIUser { id = "usr_1" };
            var own = await StandInServer.Call<IEnumerable<ApiProduct>>(done => ApiProduct.FetchOwnListings(done, _ => done(null)));
            var products = await StandInServer.Call<IEnumerable<ApiProduct>>(done => ApiProduct.FetchOwnProducts(done, _ => done(null)));

            // Price comes from priceTokens (300), and the null durationType reads as Undefined.
            Assert.Equal(("Hat", 300, TimeInterval.Undefined), (listing.Name, listing.Price, listing.DurationType));
            var product = Assert.Single(full.Products);
            Assert.Equal(("prod_1", ProductType.unknown, TimeInterval.Forevers), (product.id, product.Type, product.DurationType));
            Assert.Equal("Cannot fetch own listings, user is not logged in.", noListings);
            Assert.Equal("Cannot fetch own products, user is not logged in.", noProducts);
            Assert.Equal("lst_1", Assert.Single(own).id);
            Assert.Equal("prod_1", Assert.Single(products).id);
            // Only four requests were recorded for six calls: the two made before sign-in were
            // refused without contacting the server.
            Assert.Equal(new[] { "listing/lst_1?hydrate=true&worldId=wrld_1", "listing/lst_1?hydrateProducts=true", "user/usr_1/listings?hydrate=true", "user/usr_1/products" },
                server.Requests.Select(r => r.Path + r.Query));
        }

        [Fact]
        public async Task PurchaseSendsOnlyTheGivenOptionsAndReportsAServerFailureByItsCode()
        {
            var listing = new ApiProduct { id = "lst_1", Price = 300 };
            // done is both the success and the failure callback, so the object result holds either
            // an ApiPurchase or an error string. Per the expected body, the -1, the empty string
            // and the nulls send nothing, and totalPrice is taken from the listing's Price.
            Action<Action<object>> buy = done => listing.Purchase(-1, 2, "var_1", done, done, true, "world", "", "wrld_1", null, null, "usr_2", null);

            // Each Once starts its own server, so the same buy closure meets a different seeded
            // reply each time.
            var (bought, request) = await Once($$"""{"POST economy/purchase/listing": {{Purchase}}}""", buy);
            // A 402 refusal hands the server's message through unchanged.
            var (refused, _) = await Once("""{"POST economy/purchase/listing": {"error": {"message": "Not enough tokens", "status_code": 402}}}""", buy);
            // A 503 reports a fixed "Purchase Error." text with the status code rather than the
            // server's "Internal" message.
            var (failed, _) = await Once("""{"POST economy/purchase/listing": {"error": {"message": "Internal", "status_code": 503}}}""", buy);

            Assert.Equal(("POST", "economy/purchase/listing"), (request.Method, request.Path));
            // The comparison is on the exact string, so key order and the absence of the unset
            // options are both checked.
            Assert.Equal("""{"listingId":"lst_1","totalPrice":300,"isUnityLocalTest":true,"quantity":2,"listingVariantId":"var_1","locationType":"world","worldId":"wrld_1","isGift":true,"receiverId":"usr_2"}""",
                request.Body);
            var purchase = Assert.IsType<ApiPurchase>(bought);
            // Quantity is read from purchaseQuantity (2).
            Assert.Equal(("pur_1", 2, TimeInterval.Forevers), (purchase.id, purchase.Quantity, purchase.DurationType));
            Assert.Equal("Not enough tokens", refused);
            Assert.Equal("Purchase Error.\n\nError Code: 503", failed);
        }

        [Fact]
        public async Task PurchasesAreListedWithTheirFiltersAndTheMostRecentActiveOneIsTheFirst()
        {
            using var server = new StandInServer($$"""{"economy/purchases": [{{Purchase}}]}""");
            APIUser.CurrentUser = new APIUser { id = "usr_1" };

            // ExpirationDate maps to sort=expireDate and Ascending to order=asc (transactions
            // spell it "ascending"); Type.Expired becomes active=false, and buyerId comes from
            // CurrentUser.
            var list = await StandInServer.Call<IEnumerable<ApiPurchase>>(done => ApiPurchase.FetchList(done, _ => done(null), 5, 0,
                ApiPurchase.SortHeading.ExpirationDate, ApiPurchase.SortOrder.Ascending, ApiPurchase.Type.Expired, mostRecent: true));
            // Even with a user signed in, this call sends receiverId=usr_7 and no buyerId, and
            // asks for one active item with n=1.
            var recent = await StandInServer.Call<ApiPurchase>(done => ApiPurchase.FetchMostRecentActivePurchase(done, _ => done(null), "lst_1", "usr_7"));

            Assert.Equal("Hat", Assert.Single(list).ListingDisplayName);
            Assert.Equal("pur_1", recent.id);
            // Both calls hit economy/purchases, so only their queries tell them apart.
            Assert.Equal(new[] { "?buyerId=usr_1&n=5&offset=0&mostRecent=true&sort=expireDate&order=asc&active=false",
                "?receiverId=usr_7&listingId=lst_1&mostRecent=true&active=true&n=1" }, server.Requests.Select(Query));
        }

        [Fact]
        public async Task SubscriptionCancelInformationAndCancelTellThemselvesApartByTheExecuteFlag()
        {
            // One reply answers both calls; each result type reads its own fields from it.
            using var server = new StandInServer("""
                {"POST economy/subscription/cancel": {"totalRefundable": 100, "totalNonrefundable": 50, "totalStacksToCancel": 2,
                 "totalRefunded": 100, "totalStacksCancelled": 2, "newExpiryDate": "2024-06-01T00:00:00Z"}}
                """);
            APIUser.CurrentUser = new APIUser { id = "usr_1" };
            // Only ListingId is set; the buyerId in both bodies comes from CurrentUser.
            var purchase = new ApiPurchase { ListingId = "lst_1" };

            // The cancel-information call posts execute:false with a fixed reason string.
            var info = await StandInServer.Call<ApiPurchaseCancelSubscriptionInfo>(done => purchase.GetCancelInformation(done, _ => done(null)));
            // The given reason goes into the body, and the true argument becomes "immediate":true
            // next to execute:true.
            var cancelled = await StandInServer.Call<ApiPurchaseSubscriptionCancelledInfo>(done => purchase.Cancel(done, _ => done(null), "too dear", true));

            Assert.Equal((100, 50, 2), (info.RefundableAmount, info.NonRefundableAmount, info.TotalStacksToCancel));
            // DateTime equality compares ticks and ignores Kind, so the parsed newExpiryDate only
            // has to land on midnight, 1 June 2024.
            Assert.Equal((100, 2, new DateTime(2024, 6, 1)), (cancelled.AmountRefunded, cancelled.TotalStacksCancelled, cancelled.NewExpirationDate));
            // The two bodies put their keys in different orders, and the exact string comparison
            // depends on that order.
            Assert.Equal(new[]
            {
                """{"buyerId":"usr_1","execute":false,"reason":"client get cancel info","listingId":"lst_1"}""",
                """{"buyerId":"usr_1","listingId":"lst_1","reason":"too dear","execute":true,"immediate":true}"""
            }, server.Requests.Select(r => r.Body));
        }

        [Fact]
        public async Task TransactionsFilterOnTheSideTheirTypesSelectAndAPageCarriesItsTotal()
        {
            // The signed-in id fills toUserId in the first query.
            APIUser.CurrentUser = new APIUser { id = "usr_1" };

            // A Deposit filter sends type=sales,credits with toUserId, SortHeading.Amount becomes
            // sort=amountTokens, and the order is spelled out in full.
            var (list, listRequest) = await Once<IEnumerable<ApiTransaction>>($$"""{"economy/transactions": [{{Transaction}}]}""", done =>
                ApiTransaction.FetchList(done, _ => done(null), 20, 0, ApiTransaction.SortHeading.Amount, ApiTransaction.SortOrder.Ascending,
                    new[] { ApiTransaction.TransactionType.Deposit }));
            // Purchase and Payout send type=purchases,payouts with fromUserId=usr_7 rather than
            // the signed-in id; n=10 with offset=10 asks for the second page of ten; "hat" becomes
            // search and true becomes metadata=true. The reply wraps the list with totalCount 41.
            var (page, pageRequest) = await Once<ApiPagedTransactions>($$"""{"economy/transactions": {"transactions": [{{Transaction}}], "totalCount": 41} }""", done =>
                ApiPagedTransactions.FetchTransactions(done, _ => done(null), 10, 10, ApiTransaction.SortHeading.Seller, ApiTransaction.SortOrder.Descending,
                    new[] { ApiTransaction.TransactionType.Purchase, ApiTransaction.TransactionType.Payout }, "hat", true, "usr_7"));

            Assert.Equal("?toUserId=usr_1&n=20&offset=0&sort=amountTokens&type=sales,credits&order=ascending", Query(listRequest));
            var transaction = Assert.Single(list);
            Assert.Equal(("usr_9", "usr_1", 300), (transaction.SellerId, transaction.BuyerId, transaction.Amount));
            // TransactionImageUrl is built from API.BaseUrl, "file/" and listingImageId.
            Assert.Equal(API.BaseUrl + "file/file_9", transaction.TransactionImageUrl);
            Assert.Equal("?fromUserId=usr_7&n=10&offset=10&metadata=true&search=hat&sort=sellerDisplayName&type=purchases,payouts&order=descending", Query(pageRequest));
            Assert.Equal((41, "Hat"), (page.TotalCount, Assert.Single(page.Transactions).Name));
        }

        [Fact]
        public async Task LicencesAreFetchedAsTheActiveListAndByTheirHolderAndTarget()
        {
            using var server = new StandInServer($$"""{"economy/licenses/active": [{{License}}], "licenses": [{{License}}]}""");

            // FetchLicenses takes no filter and sends no query.
            var active = await StandInServer.Call<IEnumerable<ApiLicense>>(done => ApiLicense.FetchLicenses(done, _ => done(null)));
            // The holder, target, lower-cased type and action each become a query field, and
            // isActive=true is always added here.
            var held = await StandInServer.Call<IEnumerable<ApiLicense>>(done =>
                ApiLicense.FetchActiveLicenses("usr_1", "avtr_1", LicenseType.Avatar, "wear", done, _ => done(null)));

            var license = Assert.Single(active);
            Assert.Equal(("lic_1", LicenseType.Avatar, ProductType.unknown, true), (license.LicenseId, license.ForType, license.ProductType, license.IsActive));
            Assert.Equal("avtr_1", Assert.Single(held).ForId);
            Assert.Equal(new[] { "economy/licenses/active", "licenses?licenseHolderId=usr_1&forId=avtr_1&forType=avatar&forAction=wear&isActive=true" },
                server.Requests.Select(r => r.Path + r.Query));
        }

        [Fact]
        public async Task StoreAndItsShelvesAreFetchedHydrated()
        {
            using var server = new StandInServer($$"""
                {"economy/store": {"sellerId": "usr_9", "sellerDisplayName": "Sam", "worldId": "wrld_1", "status": "unpublished",
                  "listings": [{{Listing}}], "listingIds": ["lst_1"]},
                 "economy/store/shelves": [{"shelfTitle": "Hats", "shelfLayout": "grid", "updatedAt": "2024-05-01T10:00:00Z",
                  "listingIds": ["lst_1"], "listings": [{{Listing}}]}]}
                """);

            // Fetching a store hydrates both listings and products.
            var store = await StandInServer.Call<ApiEconomyStore>(done => ApiEconomyStore.FetchStore("esto_1", done, _ => done(null)));
            // StoresService returns a Task instead of taking callbacks, so it is awaited directly;
            // PublicPreview becomes fetch=publicPreview, and only listings are hydrated.
            var shelves = await new StoresService().GetStoreShelves("esto_1", ApiStoreShelf.ShelfVisibilityFilter.PublicPreview);

            // The seed has a worldId and no group field, and the store reads as a world store, not
            // a group store; "unpublished" maps to Status.Unpublished.
            Assert.Equal((ApiEconomyStore.Status.Unpublished, true, false), (store.StoreStatus, store.IsWorldStore, store.IsGroupStore));
            Assert.Equal("Hat", Assert.Single(store.Listings).Name);
            var shelf = Assert.Single(shelves);
            Assert.Equal(("Hats", "lst_1"), (shelf.ShelfTitle, Assert.Single(shelf.Listings).id));
            Assert.Equal(new[] { "?storeId=esto_1&hydrateListings=true&hydrateProducts=true", "?storeId=esto_1&fetch=publicPreview&hydrateListings=true" },
                server.Requests.Select(Query));
        }

        [Fact]
        public async Task GiftCheckAndPurchaseStatusPostTheirIdsAndHandOnTheReply()
        {
            using var server = new StandInServer("""
                {"POST economy/gift/check": {"eligible": false, "reason": "owns some", "eligibleProducts": ["prod_1"], "ineligibleProducts": ["prod_2"]},
                 "POST economy/productPurchaseStatus": [{"productId": "prod_1", "licenseId": "lic_1", "expiry": "2025-01-01T00:00:00Z"}]}
                """);

            // Check's success callback takes four values, which the lambda packs into one tuple; a
            // failure yields the default tuple.
            var check = await StandInServer.Call<(bool, string, List<string>, List<string>)>(done =>
                APIProductGiftingCheck.Check("lst_1", "usr_2", (eligible, reason, yes, no) => done((eligible, reason, yes, no)), _ => done(default)));
            var status = await StandInServer.Call<IEnumerable<ApiProductPurchaseStatus>>(done =>
                ApiProductPurchaseStatus.GetProductsPurchaseStatus(new List<string> { "prod_1", "prod_2" }, done, _ => done(null)));

            var (isEligible, why, eligibleProducts, ineligibleProducts) = check;
            Assert.Equal((false, "owns some", "prod_1", "prod_2"), (isEligible, why, Assert.Single(eligibleProducts), Assert.Single(ineligibleProducts)));
            Assert.Equal("lic_1", Assert.Single(status).LicenseId);
            // The product ids are sent as one comma-joined string, not a JSON array.
            Assert.Equal(new[] { """{"listingId":"lst_1","receiverId":"usr_2"}""", """{"productIds":"prod_1,prod_2"}""" }, server.Requests.Select(r => r.Body));
        }

        [Fact]
        public void ProductDetailsReadTheirKindAndPeriodIgnoringCaseWithNoneForAnythingElse()
        {
            // No server is involved: this checks only the parsing of a JSON object into the
            // details.
            var details = new ApiWeldaRiaProductDetails();
            string error = null;

            // SetApiFieldsFromJson reports failure through its return value and its ref error,
            // which serves as the assertion message. "GIFTDROP" parses to GiftDrop despite its
            // case, and "fortnight" matches no period.
            Assert.True(details.SetApiFieldsFromJson(Decode("""
                {"productType": "GIFTDROP", "enabled": true, "stores": {"steam": {"planId": "plan_1"}},
                 "giftInfo": {"period": "year", "periodAmount": 1, "bulkSize": 5}, "subscriptionInfo": {"period": "fortnight"}}
                """).Object, ref error), error);

            Assert.Equal(ApiWeldaRiaProductDetails.ProductType.GiftDrop, details.Product);
            Assert.Equal((ApiWeldaRiaProductDetails.Info.SubscriptionPeriodType.Year, 5), (details.giftInfo.Period, details.giftInfo.bulkSize));
            Assert.Equal(ApiWeldaRiaProductDetails.Info.SubscriptionPeriodType.None, details.subscriptionInfo.Period);
            Assert.Equal("plan_1", details.stores["steam"].planId);
            // Setting productType alone changes Product, so Product is read from that string;
            // "voucher" gives None.
            Assert.Equal(ApiWeldaRiaProductDetails.ProductType.None, new ApiWeldaRiaProductDetails { productType = "voucher" }.Product);
        }
    }
}
