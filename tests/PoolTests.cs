/*
 * Checks the static collection pools: Get hands back a previously released instance, emptied, and
 * disposing the handle from Get(out x) releases x. A second release of the same object throws
 * InvalidOperationException. The collection pools keep every released object, while
 * StringBuilderPool keeps at most sixteen. Each test uses its own element type, so the per-type
 * collection pools of different tests never meet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRC.Core.Pool;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The collection pools: reuse, clearing, release by Dispose, the double-release check and the size bound.
    /// </summary>
    public class PoolTests
    {
        [Fact]
        public void ReleasedCollectionsComeBackClearedAndDisposingAPooledObjectReleasesIt()
        {
            List<Guid> list;
            using (ListPool.Get(out list)) list.Add(Guid.NewGuid());
            HashSet<Guid> set;
            using (HashSetPool.Get(out set)) set.Add(Guid.NewGuid());
            var dict = DictionaryPool.Get<Guid, Uri>();
            dict[Guid.Empty] = new Uri("https://files.example/");
            DictionaryPool.Release(dict);
            var builder = StringBuilderPool.Get().Append("text");
            StringBuilderPool.Release(builder);

            Assert.Same(list, ListPool.Get<Guid>());
            Assert.Same(set, HashSetPool.Get<Guid>());
            Assert.Same(dict, DictionaryPool.Get<Guid, Uri>());
            Assert.Same(builder, StringBuilderPool.Get());
            Assert.Equal((0, 0, 0, 0), (list.Count, set.Count, dict.Count, builder.Length));
        }

        [Fact]
        public void SecondReleaseOfTheSameCollectionIsRefused()
        {
            var set = HashSetPool.Get<DateTime>();
            HashSetPool.Release(set);

            Assert.Throws<InvalidOperationException>(() => HashSetPool.Release(set));
            // Disposing the handle counts as the release, so the explicit Release after it is the
            // second one.
            ListPool.Get(out List<DateTime> list).Dispose();
            Assert.Throws<InvalidOperationException>(() => ListPool.Release(list));
        }

        [Fact]
        public void CollectionPoolsKeepEveryReleasedObjectWhileTheBuilderPoolKeepsSixteen()
        {
            var lists = Enumerable.Range(0, 40).Select(_ => ListPool.Get<TimeSpan>()).ToList();
            var builders = Enumerable.Range(0, 40).Select(_ => new StringBuilder()).ToList();
            lists.ForEach(ListPool.Release);
            builders.ForEach(StringBuilderPool.Release);

            var again = Enumerable.Range(0, 40).Select(_ => ListPool.Get<TimeSpan>()).ToList();
            // Builders are counted by identity: of the 40 released, 16 come back.
            var reused = Enumerable.Range(0, 40).Select(_ => StringBuilderPool.Get()).Count(builders.ToHashSet(ReferenceEqualityComparer.Instance).Contains);

            // List<T> compares by reference, so equal sets mean the same 40 instances were
            // returned.
            Assert.Equal(lists.ToHashSet(), again.ToHashSet());
            Assert.Equal(16, reused);
        }
    }
}
