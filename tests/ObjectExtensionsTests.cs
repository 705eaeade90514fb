/*
 * Exercises the DatabaseManager extension helpers: turning dictionary rows into typed objects
 * through a route hook, splitting and inserting into lists, building hash sets with a comparer,
 * splitting multicast delegates, and reading, writing and comparing properties by reflection. The
 * first test adds a hook to the static ToValueObjectRoute list and clears that list in a finally
 * block, so no other test sees the hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseManager;
using Xunit;

namespace Tests
{
    public class ObjectExtensionsTests
    {
        public class Row
        {
            public string Name { get; set; }
            public int? Count { get; set; }
            public double Val { get; set; }
        }

        [Fact]
        public void RowsBecomeObjectsThroughTheHooksAndNullables()
        {
            // For the "name" key the hook sets next to false and writes the property itself. For
            // every other key next is true, and the Count and Val assertions expect the usual
            // conversion to handle those keys.
            ObjectExtensions.ToValueObjectRoute.Add((object obj, KeyValuePair<string, object> item, System.Reflection.PropertyInfo info, out bool next) =>
            {
                next = item.Key != "name";
                if (!next) info.SetValue(obj, "hooked:" + item.Value, null);
            });
            try
            {
                // The rows use key casing that differs from the properties ("COUNT", "val"). A
                // long must land in int?, the string "1.5" and the int 2 in a double, and null in
                // int?. The key "other" has no property and is expected to be skipped without an
                // error.
                var rows = new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object> { { "name", "a" }, { "COUNT", 5L }, { "val", "1.5" }, { "other", 1 } },
                    new Dictionary<string, object> { { "name", "b" }, { "count", null }, { "val", 2 } }
                };

                var objects = rows.ToValueObjectList<Row>();

                Assert.Equal(new[] { "hooked:a", "hooked:b" }, objects.Select(o => o.Name));
                Assert.Equal(new int?[] { 5, null }, objects.Select(o => o.Count));
                Assert.Equal(new[] { 1.5, 2.0 }, objects.Select(o => o.Val));
            }
            finally
            {
                // ToValueObjectRoute is static and shared, so clearing it here keeps the hook out
                // of every other test.
                ObjectExtensions.ToValueObjectRoute.Clear();
            }
        }

        [Fact]
        public void ListHelpersSplitInsertAndCollect()
        {
            var items = Enumerable.Range(0, 65).ToList();
            // 65 items in chunks of 30 give 30, 30 and then the remaining 5.
            Assert.Equal(new[] { 30, 30, 5 }, items.SplitList(30).Select(l => l.Count));

            var list = new List<int> { 10, 11, 12, 13, 14 };
            // 888 goes after each even element (10, 12 and 14), so five items become eight.
            list.AddAfterEach(i => i % 2 == 0, 888);
            Assert.Equal(new[] { 10, 888, 11, 12, 888, 13, 14, 888 }, list);

            // The case-insensitive comparer folds "a" and "A" together, which leaves 2 entries.
            Assert.Equal(2, ObjectExtensions.ToHashSet(new[] { "a", "A", "b" }, StringComparer.OrdinalIgnoreCase).Count);

            var calls = new List<int>();
            Action multi = () => calls.Add(1);
            multi += () => calls.Add(2);
            // Reversing the invocation list runs the second handler first, so the delegates come
            // back one by one in subscription order.
            foreach (var single in multi.GetIndividualDelegates().Reverse())
                single();
            Assert.Equal(new[] { 2, 1 }, calls);
        }

        [Fact]
        public void PropertyHelpersReadWriteAndCompare()
        {
            var row = new Row { Name = "a", Val = 1 };
            // The keys are the exact property names, the unset Count appears as null, and Val
            // comes back as the double 1.0.
            Assert.Equal(new Dictionary<string, object> { { "Name", "a" }, { "Count", null }, { "Val", 1.0 } }, row.AsDictionary());
            Assert.Equal(new HashSet<string> { "Name", "Count", "Val" }, row.GetPropertiesName());
            Assert.True(row.HasProperty("Val"));
            // HasProperty is case-sensitive.
            Assert.False(row.HasProperty("val"));

            // "count" still reaches Count and "7" is converted to int. The unknown name "missing"
            // is expected to be ignored without throwing.
            row.SetPropertyValue("count", "7");
            row.SetPropertyValue("missing", 1);
            Assert.Equal(7, row.GetPropertyValue("Count"));

            HashSet<string> different;
            var other = new Row { Name = "b", Count = 7, Val = 1 };
            // row now has Count 7 like other, so Name is the only difference reported. Passing
            // "Name" as an ignored property makes the two rows equal.
            Assert.False(ObjectExtensions.PublicInstancePropertiesEqual(row, other, out different));
            Assert.Equal(new[] { "Name" }, different);
            Assert.True(ObjectExtensions.PublicInstancePropertiesEqual(row, other, out different, "Name"));
        }
    }
}
