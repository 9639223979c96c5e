/*
 * Checks that verdicts confirmed on one page of a board side are saved and come back when the side
 * is opened again from the same results folder.
 */
using System;
using System.IO;
using System.Linq;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Protocols.C2S;
using DaldeZo.Reviewer.Core;
using Xunit;

namespace Tests.Reviewer
{
    public class BoardSideReviewTests
    {
        [Fact]
        public void ReopeningAReviewedSideRestoresItsVerdicts()
        {
            var root = Path.Combine(Path.GetTempPath(), "reviewer-" + Guid.NewGuid().ToString("N"));
            ReviewerTestData.Create(root);
            // The side holds 12 flaws, so confirming the first page does not reach the last page.
            var item = new BoardSideItem(new BoardSideItemDto { Id = "0001-A", SequenceNO = 1, BoardSide = BoardSide.Front, FlawCount = 12 }, ReviewerTestData.Lot);
            using (var review = new BoardSideViewModel(new BoardSideContext(item, ReviewerTestData.Results(root)), null, null) { OperationMode = OperationMode.Confirm })
            {
                Assert.True(review.Init().Success);
                review.PageList.PageItems[0].ResultType = ResultType.NG;
                review.PageList.PageItems[1].ResultType = ResultType.OK;
                // The side has more pages, so last is false; Stage then writes the confirmed state
                // for the reopened model to read.
                Assert.True(review.ConfirmCurrentPage(out var last).Success);
                Assert.False(last);
                Assert.True(review.Stage().Success);
            }

            using (var reopened = new BoardSideViewModel(new BoardSideContext(item, ReviewerTestData.Results(root)), null, null))
            {
                Assert.True(reopened.Init().Success);
                // Only flaws 0 and 1 were marked, yet the third is expected OK, so confirming the
                // page turns its unmarked flaws into OK.
                Assert.Equal(new[] { ResultType.NG, ResultType.OK, ResultType.OK }, reopened.PageList.PageItems.Take(3).Select(d => d.ResultType).ToArray());
                reopened.PageList.NextPage();
                Assert.All(reopened.PageList.PageItems, d => Assert.Equal(ResultType.None, d.ResultType));
                // Only the single NG verdict counts as a final flaw; the unconfirmed second page
                // adds none.
                Assert.Equal(1, reopened.BoardSideContext.FinalFlaws);
            }
        }
    }
}
