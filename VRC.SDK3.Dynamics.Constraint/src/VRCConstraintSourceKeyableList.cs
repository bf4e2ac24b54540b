/*
 * Stores a resizable list of constraint sources in one serialized struct. The indexer checks an
 * index against totalLength, then sends 0 to 15 to the matching sourceN field through GetSlot or
 * SetSlot, and 16 upwards to overflowList. Add, Insert, RemoveAt and SetLength all work the same
 * way: ToList copies the live entries out, the method edits that List, and Store writes everything
 * back. Store fills the slots in order, replaces overflowList and sets totalLength. Being a
 * struct, the list is copied on assignment, and each copy keeps its own slots and totalLength.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRC.Dynamics
{
    /// <summary>
    /// The sources of a constraint. The first sixteen sit in their own serialized fields so each
    /// can be keyed in an animation; any further ones go in the overflow list. Only the first
    /// totalLength entries count; fixed slots past it may keep stale data.
    /// </summary>
    [Serializable]
    public struct VRCConstraintSourceKeyableList
    {
        /// <summary>
        /// Must match the number of sourceN fields and the cases in GetSlot and SetSlot, because
        /// index 16 is the first overflow entry, overflowList[0].
        /// </summary>
        private const int FlatSlotCount = 16;

        /// <summary>
        /// Count returns this, and CheckIndex bounds every index by it, so slots or overflow
        /// entries beyond it are never read.
        /// </summary>
        [SerializeField] private int totalLength;
        [SerializeField] private VRCConstraintSource source0;
        [SerializeField] private VRCConstraintSource source1;
        [SerializeField] private VRCConstraintSource source2;
        [SerializeField] private VRCConstraintSource source3;
        [SerializeField] private VRCConstraintSource source4;
        [SerializeField] private VRCConstraintSource source5;
        [SerializeField] private VRCConstraintSource source6;
        [SerializeField] private VRCConstraintSource source7;
        [SerializeField] private VRCConstraintSource source8;
        [SerializeField] private VRCConstraintSource source9;
        [SerializeField] private VRCConstraintSource source10;
        [SerializeField] private VRCConstraintSource source11;
        [SerializeField] private VRCConstraintSource source12;
        [SerializeField] private VRCConstraintSource source13;
        [SerializeField] private VRCConstraintSource source14;
        [SerializeField] private VRCConstraintSource source15;
        /// <summary>
        /// Holds entry i at overflowList[i - 16]. A default-constructed struct leaves it null with
        /// totalLength 0, which is harmless because every read passes CheckIndex first and Store
        /// assigns a new list.
        /// </summary>
        [SerializeField] private List<VRCConstraintSource> overflowList;

        /// <summary>
        /// this() zeroes every field before Store copies the sources in, and the sequence is
        /// enumerated only once.
        /// </summary>
        public VRCConstraintSourceKeyableList(IEnumerable<VRCConstraintSource> sources) : this()
        {
            overflowList = new List<VRCConstraintSource>();
            Store(new List<VRCConstraintSource>(sources));
        }

        public int Count => totalLength;

        public VRCConstraintSource this[int index]
        {
            get
            {
                CheckIndex(index);
                // Example: index 3 reads source3, and index 18 reads overflowList[2].
                return index < FlatSlotCount ? GetSlot(index) : overflowList[index - FlatSlotCount];
            }
            set
            {
                CheckIndex(index);
                if (index < FlatSlotCount)
                {
                    SetSlot(index, value);
                }
                else
                {
                    // A copy of the struct shares this List object, so a write here through a copy
                    // also changes the original, unlike a write to a slot.
                    overflowList[index - FlatSlotCount] = value;
                }
            }
        }

        public void Add(VRCConstraintSource source)
        {
            // Inserting at totalLength is an append, since List.Insert accepts Count as the end
            // position.
            Insert(totalLength, source);
        }

        public void Insert(int index, VRCConstraintSource source)
        {
            // Each insert rebuilds the whole list, so its cost grows with Count. An index outside
            // 0..Count throws here, before anything is stored.
            List<VRCConstraintSource> sources = ToList();
            sources.Insert(index, source);
            Store(sources);
        }

        public void RemoveAt(int index)
        {
            List<VRCConstraintSource> sources = ToList();
            // A bad index throws here and leaves the stored sources untouched. Example: removing
            // index 0 of three moves entries 1 and 2 into slots 0 and 1, and Count becomes 2.
            sources.RemoveAt(index);
            Store(sources);
        }

        /// <summary>
        /// Grows or shrinks the list to exactly <paramref name="length"/> sources; new sources copy
        /// the last one, as Unity's array resize does, or are default sources in an empty list.
        /// </summary>
        public void SetLength(int length)
        {
            List<VRCConstraintSource> sources = ToList();
            // Example: with 5 sources, a length of 2 removes indices 2 to 4. A negative length
            // makes RemoveRange throw.
            if (length < sources.Count)
            {
                sources.RemoveRange(length, sources.Count - length);
            }
            while (sources.Count < length)
            {
                // Growing an empty list to 3 gives three default sources (null transform, weight
                // 1). Growing [A] to 3 gives [A, A, A].
                sources.Add(sources.Count > 0 ? sources[sources.Count - 1] : VRCConstraintSource.CreateDefault());
            }
            Store(sources);
        }

        private List<VRCConstraintSource> ToList()
        {
            List<VRCConstraintSource> sources = new List<VRCConstraintSource>(totalLength);
            for (int i = 0; i < totalLength; ++i)
            {
                sources.Add(this[i]);
            }
            return sources;
        }

        private void Store(List<VRCConstraintSource> sources)
        {
            // Only the first min(Count, 16) slots are written, so slots past Count keep their old
            // values.
            for (int i = 0; i < sources.Count && i < FlatSlotCount; ++i)
            {
                SetSlot(i, sources[i]);
            }
            // Example: 20 sources put entries 16 to 19 in a new four-item list, while 10 sources
            // leave it empty.
            overflowList = sources.Count > FlatSlotCount
                ? sources.GetRange(FlatSlotCount, sources.Count - FlatSlotCount)
                : new List<VRCConstraintSource>();
            totalLength = sources.Count;
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= totalLength)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "The list holds " + totalLength + " sources.");
            }
        }

        private VRCConstraintSource GetSlot(int index)
        {
            switch (index)
            {
                case 0: return source0;
                case 1: return source1;
                case 2: return source2;
                case 3: return source3;
                case 4: return source4;
                case 5: return source5;
                case 6: return source6;
                case 7: return source7;
                case 8: return source8;
                case 9: return source9;
                case 10: return source10;
                case 11: return source11;
                case 12: return source12;
                case 13: return source13;
                case 14: return source14;
                case 15: return source15;
                // Not reached through the indexer, which only calls this for indices below 16.
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        private void SetSlot(int index, VRCConstraintSource value)
        {
            switch (index)
            {
                case 0: source0 = value; break;
                case 1: source1 = value; break;
                case 2: source2 = value; break;
                case 3: source3 = value; break;
                case 4: source4 = value; break;
                case 5: source5 = value; break;
                case 6: source6 = value; break;
                case 7: source7 = value; break;
                case 8: source8 = value; break;
                case 9: source9 = value; break;
                case 10: source10 = value; break;
                case 11: source11 = value; break;
                case 12: source12 = value; break;
                case 13: source13 = value; break;
                case 14: source14 = value; break;
                case 15: source15 = value; break;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
