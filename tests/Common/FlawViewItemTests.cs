/*
 * Checks that flaw view items format a value by its flaw type (percent, mil after a scale factor,
 * or a dash) and show the type's name, and that the type helper maps types to categories and
 * leaves Unkown out.
 */
using DaldeZo.Common.Dto;
using Xunit;

namespace Tests.Common
{
    public class FlawViewItemTests
    {
        [Fact]
        public void FlawValuesAreShownInTheUnitOfTheirType()
        {
            // The pattern accepts the percent sign with or without a space before it.
            Assert.Matches(@"^25\s?%$", new FlawViewItem(new FlawItem { FlawType = FlawType.焊盘比例, FlawValue = 0.25f }, 1).FormattedValue);
            Assert.Equal("2.00 mil", new FlawViewItem(new FlawItem { FlawType = FlawType.最小线距, FlawValue = 5.08f }, 0.01f).FormattedValue);
            Assert.Equal("-", new FlawViewItem(new FlawItem { FlawType = FlawType.开路, FlawValue = 3 }, 1).FormattedValue);
            Assert.Equal("短路", new FlawViewItem(new FlawItem { FlawType = FlawType.短路 }, 1).Name);

            Assert.Equal(FlawCategory.焊盘, FlawTypeHelper.GetCategory(FlawType.焊盘比例));
            Assert.Contains(FlawType.隔离圈小, FlawTypeHelper.Category[FlawCategory.隔离圈]);
            Assert.DoesNotContain(FlawType.Unkown, FlawTypeHelper.FlawTypes.Keys);
        }
    }
}
