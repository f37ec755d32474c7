/*
 * Calls GroupsFilter2's private FilterItem by reflection for one tree node and one client. It
 * checks exact group-name matching and the 未分组终端 node.
 */
using System.Reflection;
using Xunit;
using ZenvaLio.model;
using ZenvaLio.pages;

namespace ZenvaLio.Tests
{
    /// <summary>
    /// 终端按分组过滤：分组按";"整名匹配（"分组1"不含"分组10"），空白分组为未分组
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// A new filter is built for each call, so no state carries over between the checks.
        /// </summary>
        private static bool Shows(string node, Client client)
        {
            var filter = new GroupsFilter2(node);
            return (bool)filter.GetType().GetMethod("FilterItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(filter, new object[] { client });
        }

        [Fact]
        public void FilterMatchesWholeGroupTitles()
        {
            var a = new Client { name = "A", groups = "分组10" };
            var b = new Client { name = "B", groups = "分组2;分组1" };
            // A groups value of only a space counts as having no group.
            var c = new Client { name = "C", groups = " " };

            // 分组10 contains 分组1 as a substring, yet it must not match.
            Assert.False(Shows("分组1", a));
            Assert.True(Shows("分组1", b));
            Assert.False(Shows("分组1", c));
            Assert.False(Shows("未分组终端", b));
            Assert.True(Shows("未分组终端", c));
        }
    }
}
