/*
 * Asynchronously fetches a store's shelves; by default it asks only for public ones.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace VRC.Core.Services
{
    public interface IStoresService
    {
        UniTask<IReadOnlyList<ApiStoreShelf>> GetStoreShelves(string storeID, ApiStoreShelf.ShelfVisibilityFilter shelfVisibilityFilter = ApiStoreShelf.ShelfVisibilityFilter.Public);
    }
}
