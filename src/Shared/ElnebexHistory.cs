/*
 * Shows the account's ledger entries, newest first, in a MudTable that loads its data page by page
 * from the server. Each row carries a coloured type chip, an optional invoice or job attachment,
 * dispute details, and the amount and balance. After the first render, the component waits until
 * the controller's state holds a last entry and stores that entry's index. It then reloads the
 * table, which calls ServerReloadSafe, and that runs ServerReloadTask under a Retrier. The refresh
 * button fetches the latest entry again, reads the index again and jumps back to page 0.
 */
using Blazored.LocalStorage;
using Elnebex.Lib;
using Elnebex.Lib.Objects.Api;
using Elnebex.Lib.Objects.Records;
using Elnebex.Web;
using Elnebex.Web.Client.ProcessingTasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Elnebex.Web.Client.Shared
{
    /// <summary>
    /// Builds its markup in BuildRenderTree with fixed sequence numbers, so any element added or
    /// moved needs its own number that no other element in the tree uses.
    /// </summary>
    public class ElnebexHistory : ComponentBase
    {
        #region Injections
        [Inject]
        private IJSRuntime Js { get; set; }
        [Inject]
        private IDialogService Dialog { get; set; }

        [Inject]
        private ElnebexClientController Controller { get; set; }
        #endregion

        [Parameter]
        public string InfoText { get; set; } = "";

        /// <summary>
        /// Index of the newest entry, taken from Controller.State.LastEntry. It is null until
        /// GetLatestIndex finishes, and while it is null every table load returns an empty page.
        /// Indexes are treated as zero-based, so 41 means 42 entries in total.
        /// </summary>
        private long? _latestIndex;
        /// <summary>
        /// Filled by the reference capture during rendering, so it is null before the first render
        /// completes. OnAfterRenderAsync and OnClickRefresh both rely on it being set.
        /// </summary>
        private MudTable<ElnebexEntry> _tableView;
        /// <summary>
        /// Captured from the JobDisplayDrawer rendered after the table; OnDisplayJob opens jobs in
        /// it.
        /// </summary>
        private JobDisplayDrawer _jobDisplayDrawer;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The b-o8cyc8ktfb attribute scopes these rules, so they apply only to elements that
            // carry the same attribute, such as the time span and the thumbnail wrapper below.
            __builder.AddMarkupContent(0, "<style b-o8cyc8ktfb>\n    .selected-entry {\n        background-color: #1E88E5 !important;\n    }\n\n        .selected-entry > td {\n            color: white !important;\n        }\n\n            .selected-entry > td .mud-input {\n                color: white !important;\n            }\n</style>\n\n");
            __builder.OpenComponent<MudTable<ElnebexEntry>>(1);
            // The table calls ServerReloadSafe whenever it needs rows, for example on paging or
            // ReloadServerData. It passes the current page, the page size and a cancellation
            // token.
            __builder.AddAttribute(2, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ElnebexEntry>>>(ServerReloadSafe));
            __builder.AddAttribute(3, "Class", "my-0");
            __builder.AddAttribute(4, "Dense", true);
            __builder.AddAttribute(5, "Striped", true);
            __builder.AddAttribute(6, "Breakpoint", global::MudBlazor.Breakpoint.Sm);
            __builder.AddAttribute(7, "Hover", true);
            __builder.AddAttribute(8, "Outlined", true);
            __builder.AddAttribute(9, "ToolBarContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudText>(10);
                __builder2.AddAttribute(11, "Class", "my-2");
                __builder2.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // The caller-supplied InfoText appears at the left of the toolbar, with the
                    // refresh button pushed to the right by the spacer.
                    __builder3.AddContent(13, InfoText);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(14, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudSpacer>(15);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(16, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudIconButton>(17);
                __builder2.AddAttribute(18, "Icon", @"<path d=""M0 0h24v24H0z"" fill=""none""/><path d=""M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z""/>");
                // Clicking refresh re-reads the latest entry and reloads from page 0; see
                // OnClickRefresh.
                __builder2.AddAttribute(19, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClickRefresh));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(20, "HeaderContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudTh>(21);
                __builder2.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(23, "Time");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(24, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTh>(25);
                __builder2.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(27, "Type");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(28, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTh>(29);
                __builder2.AddAttribute(30, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(31, "Attachment");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(32, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTh>(33);
                __builder2.AddAttribute(34, "Style", "text-align: right");
                __builder2.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(36, "Amount (USD)");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(37, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTh>(38);
                __builder2.AddAttribute(39, "Style", "text-align: right");
                __builder2.AddAttribute(40, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(41, "Balance (USD)");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // Renders one row per entry, with five cells in the same order as the five header
            // cells above.
            __builder.AddAttribute(42, "RowTemplate", (Microsoft.AspNetCore.Components.RenderFragment<ElnebexEntry>)((item) => (__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudTd>(43);
                __builder2.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(45, "span");
                    // Hovering the time shows the entry's _id as a tooltip.
                    __builder3.AddAttribute(46, "title", item._id);
                    __builder3.AddAttribute(47, "b-o8cyc8ktfb");
                    // The "u" format gives date and time separated by a space and ending in Z. The
                    // Z is removed, and the value is formatted as stored, without any time zone
                    // conversion.
                    __builder3.AddContent(48, item.Time.ToString("u").Replace("Z", ""));
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(49, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTd>(50);
                __builder2.AddAttribute(51, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudChip<string>>(52);
                    __builder3.AddAttribute(53, "Variant", global::MudBlazor.Variant.Text);
                    __builder3.AddAttribute(54, "Color", GetChipColor(item.Type));
                    __builder3.AddAttribute(55, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(56, item.Type);
                    }
                    ));
                    __builder3.CloseComponent();
                    // Job entries get a second, neutral chip with their job.function metadata, but
                    // only when that key is present.
                    if (item.Type == "job" && item.HasMeta("job.function"))
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudChip<string>>(57);
                        __builder3.AddAttribute(58, "Variant", global::MudBlazor.Variant.Text);
                        __builder3.AddAttribute(59, "Color", global::MudBlazor.Color.Default);
                        __builder3.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(61, item.GetMeta("job.function"));
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(62, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTd>(63);
                __builder2.AddAttribute(64, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // The invoice button appears only for deposits that have a stripe.sessionId
                    // and are dated on or after AccountLoggedIn.DateOfFirstTxWithNewCompany.
                    // Earlier deposits show no attachment.
                    if (item.Type == "deposit" && item.HasMeta("stripe.sessionId") && item.Time >= AccountLoggedIn.DateOfFirstTxWithNewCompany)
                    {
                        __builder3.OpenComponent<MudBlazor.MudIconButton>(65);
                        __builder3.AddAttribute(66, "Icon", AttachmentIcon);
                        __builder3.AddAttribute(67, "Color", global::MudBlazor.Color.Default);
                        __builder3.AddAttribute(68, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDisplayInvoice(item)));
                        __builder3.CloseComponent();
                    }
                    // A job shows its attachment only when both file.input and file.output
                    // metadata exist and storage.expired is not true. The icon and the thumbnail
                    // both open the same drawer.
                    if (item.Type == "job" &&
                        item.HasMeta("file.input", "file.output") &&
                        !item.GetMetaAsBool("storage.expired"))
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudIconButton>(69);
                        __builder3.AddAttribute(70, "Icon", AttachmentIcon);
                        __builder3.AddAttribute(71, "Color", global::MudBlazor.Color.Default);
                        __builder3.AddAttribute(72, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDisplayJob(item)));
                        __builder3.CloseComponent();
                        __builder3.OpenElement(73, "div");
                        __builder3.AddAttribute(74, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDisplayJob(item)));
                        __builder3.AddAttribute(75, "style", "display:inline-block; cursor: pointer;");
                        __builder3.AddAttribute(76, "b-o8cyc8ktfb");
                        __builder3.OpenComponent<JobThumbnail>(77);
                        // The thumbnail is keyed by the file.output metadata value. The
                        // null-conditional chain yields null rather than throwing if Meta is
                        // missing.
                        __builder3.AddAttribute(78, "Id", item?.Meta?.GetValueOrDefault("file.output"));
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                    }
                    if (item.Type == "dispute")
                    {
                        // Each dispute value is optional. A line appears in the stack below only
                        // when its value was found, so a dispute with no metadata renders an empty
                        // stack.
                        decimal? disputeFee = item.GetMetaAsDecimal("dispute.fee");
                        decimal? disputeOrigAmount = item.GetMetaAsDecimal("dispute.originalAmount");
                        string disputeOrigTxId = item.GetMeta("dispute.originalTxId");
                        // The dispute.status value wins, and stripe.disputeStatus is used only
                        // when it is null.
                        string disputeStatus = item.GetMeta("dispute.status") ?? item.GetMeta("stripe.disputeStatus");
                        __builder3.OpenComponent<MudBlazor.MudStack>(79);
                        __builder3.AddAttribute(80, "Spacing", 1);
                        __builder3.AddAttribute(81, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                if (disputeFee != null)
                                {
                                    __builder4.OpenComponent<MudBlazor.MudText>(82);
                                    __builder4.AddAttribute(83, "Typo", global::MudBlazor.Typo.button);
                                    __builder4.AddAttribute(84, "Color", global::MudBlazor.Color.Default);
                                    __builder4.AddAttribute(85, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                        // The "N" format uses the current culture's separators and
                                        // two decimals, so 1234.5 becomes 1,234.50 under en-US.
                                        __builder5.AddContent(86, "Dispute fee: " + disputeFee.Value.ToString("N") + " USD");
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                }
                                if (disputeOrigAmount != null)
                                {
                                    __builder4.OpenComponent<MudBlazor.MudText>(87);
                                    __builder4.AddAttribute(88, "Typo", global::MudBlazor.Typo.button);
                                    __builder4.AddAttribute(89, "Color", global::MudBlazor.Color.Default);
                                    __builder4.AddAttribute(90, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                        __builder5.AddContent(91, "Original amount: " + disputeOrigAmount.Value.ToString("N") + " USD");
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                }
                                if (disputeOrigTxId != null)
                                {
                                    __builder4.OpenComponent<MudBlazor.MudText>(92);
                                    __builder4.AddAttribute(93, "Typo", global::MudBlazor.Typo.button);
                                    __builder4.AddAttribute(94, "Color", global::MudBlazor.Color.Default);
                                    __builder4.AddAttribute(95, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                        __builder5.AddContent(96, "Original tx: " + disputeOrigTxId);
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                }
                                // Only the exact status "won" adds the "Funds returned" line; any
                                // other status adds nothing.
                                if (disputeStatus == "won")
                                {
                                    __builder4.OpenComponent<MudBlazor.MudText>(97);
                                    __builder4.AddAttribute(98, "Typo", global::MudBlazor.Typo.button);
                                    __builder4.AddAttribute(99, "Color", global::MudBlazor.Color.Default);
                                    __builder4.AddAttribute(100, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                        __builder5.AddContent(101, "Funds returned");
                                    }
                                    ));
                                    __builder4.CloseComponent();
                                }
                            }
                            ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(102, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTd>(103);
                __builder2.AddAttribute(104, "Class", "money-amount");
                __builder2.AddAttribute(105, "Style", "text-align: right");
                __builder2.AddAttribute(106, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // "N4" fixes four decimals, so -0.25 is shown as -0.2500 and 12 as 12.0000.
                    __builder3.AddContent(107, item.Amount.ToString("N4"));
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(108, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudTd>(109);
                __builder2.AddAttribute(110, "Class", "money-amount");
                __builder2.AddAttribute(111, "Style", "text-align: right");
                __builder2.AddAttribute(112, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(113, item.Balance.ToString("N4"));
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(114, "PagerContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudTablePager>(115);
                __builder2.AddAttribute(116, "HorizontalAlignment", global::MudBlazor.HorizontalAlignment.End);
                __builder2.AddAttribute(117, "HidePageNumber", false);
                __builder2.AddAttribute(118, "HidePagination", false);
                __builder2.AddAttribute(119, "HideRowsPerPage", false);
                __builder2.CloseComponent();
            }
            ));
            // Re-assigned on every render, so _tableView always points at the live table instance.
            __builder.AddComponentReferenceCapture(120, (__value) => _tableView = (MudTable<ElnebexEntry>)__value);
            __builder.CloseComponent();
            __builder.AddMarkupContent(121, "\n\n\n");
            __builder.OpenComponent<JobDisplayDrawer>(122);
            __builder.AddComponentReferenceCapture(123, (__value) => {
_jobDisplayDrawer = (JobDisplayDrawer)__value;
            }
            );
            __builder.CloseComponent();
        }

        [Parameter]
        public string FilterType { get; set; }

        [Parameter]
        public DateTime? FilterFromTime { get; set; }

        /// <summary>
        /// On the first render, the table may already have asked for data while _latestIndex was
        /// null and received an empty page. This hook waits for the index, re-renders, and then
        /// forces the table to fetch real data. Later renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await GetLatestIndex();
                StateHasChanged();
                await _tableView.ReloadServerData();
            }
        }

        private async Task GetLatestIndex()
        {
            // Polls the controller state once a second, with no upper limit, until a last entry
            // exists. Callers therefore wait until the controller has loaded one.
            while (Controller.State.LastEntry == null)
                await Task.Delay(1000);

            _latestIndex = Controller.State.LastEntry.Index;
        }

        private async Task<TableData<ElnebexEntry>> ServerReloadTask(TableState state)
        {
            // Without a known newest index, no page range can be computed, so an empty result is
            // returned instead.
            if (!_latestIndex.HasValue)
            {
                return new TableData<ElnebexEntry>();
            }

            // Indexes count every entry: with a filter, the matching entries are fetched and paged here
            var isFiltered = FilterType != null || FilterFromTime != null;
            // Without a filter, paging is done by index, walking down from the newest entry. With
            // latest index 41, page 1 and page size 10, ToIndex is 31 and Count is 10, so entries
            // 31 down to 22 are requested. With a filter, Count is latest+1 and ToIndex is the
            // latest index, so up to every entry is fetched in one call and paged below.
            var txRequest = new PostAccountTx()
            {
                Input = new TxFilter(null, null, null, null, null, resultsPerPage: 100, requiresValidation: true)
                {
                    FromTime = FilterFromTime,
                    Descending = true,
                    Count = isFiltered ? (int)(_latestIndex + 1) : state.PageSize
                ,
                    ToIndex = isFiltered ? _latestIndex : _latestIndex - (state.Page * state.PageSize)
                ,
                    Type = FilterType
                }
            };

            // Call fills txRequest.Output. Any exception it throws leaves this method and reaches
            // the Retrier in ServerReloadSafe.
            await Controller.AccountApiClient.Call(txRequest);

            // For filtered results the page is cut locally. With page 2 and size 10, Skip 20 and
            // Take 10 give matching items 20 to 29. Unfiltered output is already exactly one page.
            var data = new TableData<ElnebexEntry>() { Items = isFiltered ? txRequest.Output.Skip(state.Page * state.PageSize).Take(state.PageSize) : txRequest.Output };
            // The pager's total comes from the number of matching entries returned when filtered,
            // and from latest index + 1 otherwise. An index of 41 gives 42 entries and 5 pages of
            // 10.
            data.TotalItems = isFiltered ? txRequest.Output.Length : (int)(_latestIndex + 1);

            // Logs the requested page and the computed ToIndex to the browser console, which helps
            // check the index arithmetic above.
            Console.WriteLine($"Loading page {state.Page} with {state.PageSize} items (lastEntry= {_latestIndex}), " +
                $"ToIdx: {txRequest.Input.ToIndex}");
            return data;
        }

        /// <summary>
        /// Maps an entry type to its chip colour. Disputes and cancellations share the error
        /// colour, and any unlisted or null type falls back to the default colour.
        /// </summary>
        Color GetChipColor(string valueType)
        {
            switch (valueType)
            {
                case "deposit":
                    return Color.Success;
                case "job":
                    return Color.Info;
                case "dispute":
                case "cancel":
                    return Color.Error;
                default:
                    return Color.Default;
            }
        }

        /// <summary>
        /// SVG path markup passed as the Icon of both the invoice button and the job attachment
        /// button.
        /// </summary>
        public string AttachmentIcon { get => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.5 6v11.5c0 2.21-1.79 4-4 4s-4-1.79-4-4V5c0-1.38 1.12-2.5 2.5-2.5s2.5 1.12 2.5 2.5v10.5c0 .55-.45 1-1 1s-1-.45-1-1V6H10v9.5c0 1.38 1.12 2.5 2.5 2.5s2.5-1.12 2.5-2.5V5c0-2.21-1.79-4-4-4S7 2.79 7 5v12.5c0 3.04 2.46 5.5 5.5 5.5s5.5-2.46 5.5-5.5V6h-1.5z\"/>"; }

        /// <summary>
        /// Builds the invoice address from the configured API URL, the entry's UserId and its _id
        /// with a .pdf suffix. It then opens that address in a new browser tab through window.open.
        /// </summary>
        private async Task OnDisplayInvoice(ElnebexEntry entry)
        {
            var url = $"{App.Conf.ApiUrl}/invoice/{entry.UserId}/{entry._id}.pdf";
            await Js.InvokeVoidAsync("window.open", url, "_blank");
        }

        /// <summary>
        /// Passes the whole entry to the drawer. The drawer reference exists only after the first
        /// render, which is always the case once a row can be clicked.
        /// </summary>
        private async Task OnDisplayJob(ElnebexEntry job)
        {
            _jobDisplayDrawer.OpenJob(job);
        }

        /// <summary>
        /// Each table load gets a new Retrier built from RetryParameters.DefaultInfinite. The
        /// table's cancellation token goes to it, so the token can end a load the table no longer
        /// needs.
        /// </summary>
        private Task<TableData<ElnebexEntry>> ServerReloadSafe(TableState arg, CancellationToken token)
        {
            // The lambda calls ServerReloadTask anew each time it runs, so every attempt builds a
            // fresh request from the current page state and _latestIndex.
            var t = new TaskProcessing<TableData<ElnebexEntry>>(() =>
            {
                return ServerReloadTask(arg);
            });

            var retrier = new Retrier(RetryParameters.DefaultInfinite);
            return retrier.RunProcessing(t, token);
        }

        /// <summary>
        /// The order matters. GetLatestIndex reads Controller.State.LastEntry, so the freshly
        /// fetched entry is handed to TryUpdateEntry first. The page then resets to 0, so the
        /// reload shows the newest entries, and only after that does the table fetch again.
        /// </summary>
        private async Task OnClickRefresh()
        {
            try
            {
                var getLastTx = new GetAccountTxLast();
                await Controller.AccountApiClient.Call(getLastTx);
                var entry = getLastTx.Output;
                Controller.TryUpdateEntry(entry);
                await GetLatestIndex();
                _tableView.CurrentPage = 0;
                await _tableView.ReloadServerData();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any failure other than cancellation is reported through the controller.
                // Cancellations are not caught here and pass on to the caller.
                Controller.DisplayError(ex);
            }
        }
    }
}
