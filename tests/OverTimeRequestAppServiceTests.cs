/*
 * xUnit tests for the overtime app service, run against seeded SQLite data. xUnit creates a fresh
 * class instance for each test, so each test seeds its own temporary database and repoints the
 * shared connection string at it. The tests cover search by assignment, by code and by date, the
 * detail view for an action holder, missing requests, and the grid's approve or reject text.
 */
using BLL.Workflow.AppServices.AdministrativeRequests;
using DALTATO.ExtensionMethods.Paging;
using Models.Basics.Security;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.Enums;
using Models.Workflow.Global;
using SST.Exceptions.BaseExceptions;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Workflow.Tests
{
    public class OverTimeRequestAppServiceTests
    {
        /// <summary>
        /// Any value other than AssignToMy; the search then filters by creator.
        /// </summary>
        private const byte AssignToOthers = 2;
        private readonly OverTimeRequestAppService _service;

        public OverTimeRequestAppServiceTests()
        {
            // A new file name on each run keeps tests from sharing rows.
            Example.Program.Seed($"Data Source={Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")}");
            _service = new OverTimeRequestAppService();
        }

        [Fact]
        public async Task Search_ByAssignment_NamesCreatorOrHolder()
        {
            // User 2 holds the active action on request 1 only; the done action on request 2 does
            // not count.
            var toAct = await _service.GetOverTimeRequestsForSearch(new RequestSearchDto { AssignTypeId = (byte)AssignType.AssignToMy, UserId = 2, IsCopied = false });
            // User 1 created request 1 only.
            var own = await _service.GetOverTimeRequestsForSearch(new RequestSearchDto { AssignTypeId = AssignToOthers, UserId = 1, IsCopied = false });

            // The assignment search expects the creator's name, while the creator search expects
            // the name of the pending action's holder.
            Assert.Equal((1, "Ahmed"), (toAct.Data.Single().RequestId, toAct.Data.Single().UserName));
            Assert.Equal((1, "Sara"), (own.Data.Single().RequestId, own.Data.Single().UserName));
        }

        [Fact]
        public async Task Search_DocCodeAndDate_NarrowTheResult()
        {
            // 1002 is matched as a substring of the second request's code.
            var byDocCode = await _service.GetOverTimeRequestsForSearch(new RequestSearchDto { AssignTypeId = AssignToOthers, DocCode = "1002", IsCopied = false });
            // The from-date falls between the two seeded creation times, so only request 2
            // remains.
            var byDate = await _service.GetOverTimeRequestsForSearch(new RequestSearchDto { AssignTypeId = AssignToOthers, FromDate = new DateTime(2026, 11, 20), IsCopied = false });
            // An empty code applies no filter, so both requests come back, newest first.
            var emptyDocCode = await _service.GetOverTimeRequestsForSearch(new RequestSearchDto { AssignTypeId = AssignToOthers, DocCode = "", IsCopied = false });

            Assert.Equal(2, byDocCode.Data.Single().RequestId);
            Assert.Equal(2, byDate.Data.Single().RequestId);
            Assert.Equal(new[] { 2, 1 }, emptyDocCode.Data.Select(a => a.RequestId));
            Assert.Equal(2, emptyDocCode.TotalCount);
        }

        [Fact]
        public async Task Details_SeenByActionHolder()
        {
            // Set in the test's own async flow so that the awaited call sees it.
            CurrentUser.UserId = 2;

            var details = await _service.GetOverTimeRequestDetails(1, (byte)AssignType.AssignToMy);

            // The expected date takes year, month and day from the attendance record, read in the
            // Um Al-Qura calendar, and hour and minute from the request's creation time.
            Assert.Equal(new DateTime(1448, 6, 3, 14, 5, 0, new UmAlQuraCalendar()), details.RequestDate);
            // Hours and minutes are expected to be zero-padded to two digits.
            Assert.Equal(("07:05", "16:00"), (details.StartingHour, details.EndingHour));
            Assert.Equal("timesheet.pdf", details.Attachments.Single().name);
            Assert.False(details.AllowChooseStartingEndingHour);
            Assert.Equal(4, details.MaxOverTimeRequestHour);
            Assert.False(details.AreAllControlsEnabled);
        }

        [Fact]
        public async Task Details_MissingRequest_ThrowsNotActiveOrExpired()
        {
            CurrentUser.UserId = 2;

            // Request 99 does not exist, and the expected message depends only on the assign type.
            var notActive = await Assert.ThrowsAsync<GeneralBLLException>(() => _service.GetOverTimeRequestDetails(99, AssignToOthers));
            var expired = await Assert.ThrowsAsync<GeneralBLLException>(() => _service.GetOverTimeRequestDetails(99, (byte)AssignType.AssignToMy));

            Assert.Equal(GlobalResource.GlobalInfo_NOTACTIVEREQUEST, notActive.Message);
            Assert.Equal(GlobalResource.GlobalInfo_EXPIREDREQUEST, expired.Message);
        }

        [Fact]
        public async Task Grid_ShowsTitleWithHtmlNoteOrTitleAlone()
        {
            var page = await _service.GetAllForGrid(new PagingParametersDto<OverTimeRequestSearchDto> { Search = new OverTimeRequestSearchDto() });

            // Newest first: request 2 shows only its title, since it has no note, while request 1
            // shows its title, a dash and the note HTML-encoded, with its newline turned into <br
            // />.
            Assert.Equal(new[] { "Rejected", "Approved - Two hours only<br />After 4 &amp; before 8" }, page.Data.Select(a => a.ApproveRejectNoteForApi));
            Assert.Equal(2, page.TotalCount);
        }

        [Fact]
        public async Task Grid_DocCodeMatchingNothing_IsEmpty()
        {
            // OT-9 is not a substring of any seeded code.
            var page = await _service.GetAllForGrid(new PagingParametersDto<OverTimeRequestSearchDto> { Search = new OverTimeRequestSearchDto { DocCode = "OT-9" } });

            Assert.Empty(page.Data);
            Assert.Equal(0, page.TotalCount);
        }
    }
}
