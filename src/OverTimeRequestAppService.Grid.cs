/*
 * Loads one page of overtime requests for a grid from the repository, then fills each row's API
 * note by joining its approve/reject title with its note converted to HTML.
 */
using BLL.Workflow._IAppServices;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using DAL.Workflow;
using Models.Basics.Security;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;
using DALTATO.ExtensionMethods.Paging;
using System;
using System.Threading.Tasks;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        public async Task<PagingResult<OverTimeRequestGridDto>> GetAllForGrid(PagingParametersDto<OverTimeRequestSearchDto> input)
        {
            try
            {
                var request = await _UnitOfWork.OverTimeRequestRepo.GetAllForGrid(input, DocumentTypeEnum.OverTimeRequest);

                var requests = request;
                // Rows are changed in place, so the same paging result is returned with the field
                // filled.
                requests.Data.ForEach
                (
                    row =>
                    {
                        // Example: title "Rejected" with note "late" gives "Rejected - " plus
                        // ToHTML("late"); an empty or null note leaves only the title.
                        row.ApproveRejectNoteForApi = $"{row.ApproveRejectTypeTitle}{(!string.IsNullOrEmpty(row.ApproveRejectNote) ? $" - {DALTATO.ArchitectureBase.ExtensionMethods.StringExtensions.ToHTML(row.ApproveRejectNote)}" : "")}";
                    }
                );

                return requests;
            }
            catch (Exception ex)
            {
                TrackException(ex);
                // Rethrowing with throw; keeps the original stack trace after TrackException
                // records it.
                throw;
            }
        }
    }
}
