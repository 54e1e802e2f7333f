/*
 * Serves overtime workflow requests in two ways: a filtered, paged search and a details model for
 * one request. The search builds a predicate from the optional date and document-code filters and
 * passes it to the shared request search. The details method first derives the message and the
 * fixeds flags from the user's active action. It then reads the request, its permission data,
 * overtime hours, attachments and state setting inside one read-committed unit of work. The edit
 * flags are set in a fixed order, so each later step overrides the earlier ones.
 */
using SST.ExtensionMethods.Linq;
using SST.ExtensionMethods.Paging;
using SST.ExtensionMethods.String;
using SST.ExtensionMethods.Validators;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using BLL.Workflow.ValidatorServices;
using DAL.Workflow;
using Microsoft.EntityFrameworkCore;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.Repo;
using Models.Workflow.Enums;
using Models.Workflow.Global;
using Models.Workflow.Global.General;
using Models.Workflow.Helpers;
using Models.Workflow.Helpers.ViewModel;
using Models.Workflow.RequestAction;
using Models.Workflow.RequestData.Dto;
using Models.Workflow.RequestData.Repo;
using SST.Exceptions.BaseExceptions;
using SST.Exceptions.BusinessLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BLL.Workflow._IAppServices;
using Global = BLL.Workflow._RepoServices.Global;
using Models.Workflow.AdministrativeRequests;
using BLL.Workflow._IAppServices._Common;
using Models.Workflow.BasicData.Repo;
using Models.Workflow.Global.Repo.Repo.User;


namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        #region Search

        public async Task<PagingResult<OverTimeRequestGridDto>> GetOverTimeRequestsForSearch(Models.Workflow.RequestSearchDto search)
        {
            // Becomes 2 when the search targets requests assigned to the current user and 1
            // otherwise, and is passed as the last argument of the shared search.
            var displayUserName = search.AssignTypeId == (byte)AssignType.AssignToMy ? (byte)2 : (byte)1;

            // Starts from an always-true predicate so each supplied filter is AND-ed on, and a
            // search with no filters adds no extra condition.
            var exp = PredicateBuilder.True<OverTimeRequestGridDto>();

            if (!String.IsNullOrWhiteSpace(search.DocCode))
                exp = exp.And(a => a.DocCode.Contains(search.DocCode));

            if (search.FromDate is not null)
                exp = exp.And(a => a.RequestDate >= search.FromDate);

            // Duplication bounds apply only to copied-request searches and narrow the same
            // RequestDate as FromDate, so both lower bounds must hold; with FromDate on day 5 and
            // FromDuplicationDate on day 10, only requests from day 10 on match.
            if ((bool)search.IsCopied)
            {
                if (search.FromDuplicationDate is not null)
                    exp = exp.And(a => a.RequestDate >= search.FromDuplicationDate);
            }

            if (search.ToDate is not null)
                exp = exp.And(a => a.RequestDate <= search.ToDate);

            // As with the lower bound, both upper bounds must hold, so the earlier of ToDate and
            // ToDuplicationDate is the effective limit.
            if ((bool)search.IsCopied)
            {
                if (search.ToDuplicationDate is not null)
                    exp = exp.And(a => a.RequestDate <= search.ToDuplicationDate);
            }



            // The date and code filters travel only inside exp; the remaining search fields are
            // passed as separate arguments.
            var result = await new Global().GetRequestsForSearch<OverTimeRequestGridDto>(search.RequestTypeId
                 , search.RequestNo, search.AssignTypeId, search.RequestStateId, search.DynamicRequestStateToken,
                search.UserId, search.DynamicUserCodeToken, search.TaskId0, search.TaskId1, search.IsSent, search.IsCopied, exp, 0,
                displayUserName);

            return result;
        }
        #endregion

        #region Get Model
        public async Task<OverTimeRequestDetailsDto> GetOverTimeRequestDetails(int requestId, byte assignTypeId)
        {
            var noDevExpRequestData = new OverTimeRequestDetailsDto();

            var messageModel = new MessageModel(GlobalResource.GlobalInfo_EXPIREDREQUEST,
                                                 GlobalResource.GlobalInfo_EXPIREDREQUEST_AR);

            // Holds true as its first element; a second element, false, is added only when the
            // request is not active for this user.
            var fixeds = new List<dynamic>();
            fixeds.Add(true);

            var requestAction = new RequestAction();
            var messagedtosActions = await requestAction.GetRequestActiveAction(requestId, assignTypeId);
            // The not-active message and flag apply when the request is not assigned to the user,
            // or when it is and the active action has not started yet; a null action for an
            // assigned request keeps the expired message.
            if (assignTypeId != (byte)AssignType.AssignToMy
                 || (messagedtosActions != null && messagedtosActions.WFRequestActionStateId == (byte)RequestActionState.NotYet))
            {
                messageModel = new MessageModel(GlobalResource.GlobalInfo_NOTACTIVEREQUEST,
                                                 GlobalResource.GlobalInfo_NOTACTIVEREQUEST_AR);
                fixeds.Add(false);
            }


            using (var uow = new UnitOfWork(System.Data.IsolationLevel.ReadCommitted))
            {
                var request = await uow.WfRequestTable.GetByIdAsync(requestId);

                // A missing request raises a business error with whichever message was chosen
                // above.
                if (request == null)
                {
                    ThrowExceptions.Business_GeneralBLLException(messageModel);
                }

                noDevExpRequestData.RequestId = requestId;
                noDevExpRequestData.ProjAssignPersonAttendLeavesAbsencesPermissionsId = request.ProjAssignPersonAttendLeavesAbsencesPermissionsId;
                noDevExpRequestData.DocCode = request.DocNumber;
                noDevExpRequestData.RequestData = request.CreatorMessageHeader;
                noDevExpRequestData.WfRequestTypeId = request.WFRequestTypeId;
                noDevExpRequestData.WfRequestStateId = request.WFRequestStateId;
                // The request type description comes from the shared base class, keyed by the
                // stored type id.
                noDevExpRequestData.WfRequestTypeDesc = GetRequestTypeDesc(request.WFRequestTypeId);

                noDevExpRequestData.Fixeds = fixeds;
                noDevExpRequestData.MessageModel = messageModel;

                #region fillProjAssignPersonAttendLeavesAbsencesPermissions

                // The permission record must load, because the request date below is read from its
                // Year, MonthNo and DayNo.
                noDevExpRequestData.ProjAssignPersonAttendLeavesAbsencesPermissions =
                    await new CommonRequestFunctions().FillProjAssignPersonAttendLeavesAbsencesPermissionsData(
                        request.ProjAssignPersonAttendLeavesAbsencesPermissionsId);

                // Builds "year/month/day HH:mm" from the permission record's date parts and the
                // creation time, then converts that string to a Gregorian date.
                noDevExpRequestData.RequestDate = String.Format("{0}/{1}/{2} {3}",
                    noDevExpRequestData.ProjAssignPersonAttendLeavesAbsencesPermissions.Year
                    , noDevExpRequestData.ProjAssignPersonAttendLeavesAbsencesPermissions.MonthNo,
                    noDevExpRequestData.ProjAssignPersonAttendLeavesAbsencesPermissions.DayNo,
                    request.CreationDate.ToString("HH:mm")).ConvertToMiladiDate();
                #endregion

                // Runs after the manual assignments above, copying values from the stored request
                // onto the details model.
                PropertyCopier<WfRequest, OverTimeRequestDetailsDto>.Copy(request, noDevExpRequestData);


                // Only the first overtime row for the request is used; if none exists,
                // StartingHour and EndingHour keep their defaults.
                var overTimeRequestData = await uow.MsgRequestOverTimeTable.Get(a => a.WFRequestId == requestId).FirstOrDefaultAsync();
                if (overTimeRequestData != null)
                {
                    // Pads each part to two digits, so FromHour 7 and FromMinute 5 give "07:05".
                    noDevExpRequestData.StartingHour =
                        overTimeRequestData.FromHour.ToString().PadLeft(2, '0') + ":" +
                        overTimeRequestData.FromMinute.ToString().PadLeft(2, '0');
                    noDevExpRequestData.EndingHour =
                        overTimeRequestData.ToHour.ToString().PadLeft(2, '0') + ":" +
                        overTimeRequestData.ToMinute.ToString().PadLeft(2, '0');
                }

                // All attachments are read here but used only when the helper below finds no last
                // attachment.
                var requestAttachments = await uow.MsgRequestAttachmentTable.Get(a => a.WFRequestId == requestId).ToListAsync();

                using (var requestAttachment = new _RepoServices.AdministrativeRequests.RequestAttachment())
                {
                    var lasRequestAttachment = await requestAttachment.GetRequestAttachment(requestId);
                    // When a last attachment exists, the grid holds that single entry; otherwise
                    // it lists every stored attachment. Every entry gets isLast true, view false
                    // and empty mime type and size.
                    if (lasRequestAttachment != null)
                    {
                        var attachment = new List<AttachmentGrid>();
                        attachment.Add(new AttachmentGrid()
                        {
                            id = (int)lasRequestAttachment.MSGRequestAttachmentId,
                            name = lasRequestAttachment.AttachmentName,
                            mime_type = "",
                            size = "",
                            isLast = true,
                            view = false,
                            createDate = lasRequestAttachment.CreationDate.ToString()
                        });

                        noDevExpRequestData.Attachments = attachment;
                    }
                    else
                    {
                        var attachment = new List<AttachmentGrid>();
                        foreach (var item in requestAttachments)
                        {
                            attachment.Add(new AttachmentGrid()
                            {
                                id = (int)item.MSGRequestAttachmentId,
                                name = item.AttachmentName,
                                mime_type = "",
                                size = "",
                                isLast = true,
                                view = false,
                                createDate = item.CreationDate.ToString()
                            });
                        }

                        noDevExpRequestData.Attachments = attachment;

                    }
                }


                #region get AllowShowBtnArchive

                // Archive-button visibility depends on the request id and its current workflow
                // state.
                noDevExpRequestData.AllowShowBtnArchive = await new CheckExtensionMethod().AllowShowBtnArchiveInRequest(requestId, request.WFRequestStateId);

                #endregion


                // The overtime setting is matched by the request's current workflow state, so the
                // hour rules can differ per step.
                var overTimeRequestSettingData = await uow.WfOverTimeRequestSettingTable.Get(a => a.WorkFlowStateId == request.WFRequestStateId).FirstOrDefaultAsync();
                if (overTimeRequestSettingData != null)
                {
                    // Hour choice stays open unless the setting's entry state is 1; whenever a
                    // setting exists, all controls are disabled at this point.
                    noDevExpRequestData.AllowChooseStartingEndingHour = overTimeRequestSettingData.StartingEndingHourEnterState != 1;
                    noDevExpRequestData.MaxOverTimeRequestHour = overTimeRequestSettingData.OverTimeRequestHour;

                    noDevExpRequestData.AreAllControlsEnabled = false;
                }


                //when creation
                if (await new CommonValidatorRequest().HaveUserRequestCreationAccess(requestId, noDevExpRequestData.AreAllControlsEnabled))
                {
                    // With creation access, which receives the current enabled flag, every control
                    // and the hour choice are re-enabled and the hour cap is set to 0, overriding
                    // the state setting.
                    noDevExpRequestData.AreAllControlsEnabled = true;
                    noDevExpRequestData.AllowChooseStartingEndingHour = true;
                    noDevExpRequestData.MaxOverTimeRequestHour = 0;
                }

                // Adding attachments is allowed whatever the state, access or action.
                noDevExpRequestData.AllowAddAttachment = true;

                #region when no active in action
                // Applied last, so it overrides creation access: with no active action, or one not
                // yet started, controls are disabled. Unlike the earlier check, the assign type
                // plays no part here.
                if (messagedtosActions == null || messagedtosActions.WFRequestActionStateId == (byte)RequestActionState.NotYet)
                {
                    noDevExpRequestData.AreAllControlsEnabled = false;
                }
                #endregion

                // The model is returned inside the using block, so the unit of work is disposed
                // after all reads complete.
                return noDevExpRequestData;
            }
        }


      
        #endregion

    }
}
