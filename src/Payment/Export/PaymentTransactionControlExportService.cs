/*
 * Builds an Excel reconciliation report for one application's payments. It fetches the payments
 * that match a query from the order service, looks up each payment's transaction-control record in
 * the repository, and pairs the two into response models. It then fills a per-export copy of a
 * template workbook kept under the web root. Each payment takes two rows: the payment's own values
 * sit above the control record's values, each compared field is green when its match flag is true
 * and red otherwise, and a merged cell gives the overall verdict. The filled workbook is saved
 * into a memory stream and the copy is deleted.
 */
using GALREVAN.OrderService.Entities;
using Syncfusion.XlsIO;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business.Payment.Export;

public class PaymentTransactionControlExportService : IPaymentTransactionControlExportService
{
    private readonly IOrderService _orderService;
    /// <summary>
    /// Called once for each exported payment, to fetch the record that the payment is compared
    /// against.
    /// </summary>
    private readonly IPaymentTransactionControlRepository _paymentTransactionControlRepository;
    /// <summary>
    /// Supplies WebRootPath, the folder that holds the template and its per-export copies.
    /// </summary>
    private readonly IWebHostEnvironment _environment;

    public PaymentTransactionControlExportService(
        IOrderService orderService,
        IWebHostEnvironment environment,
        IPaymentTransactionControlRepository paymentTransactionControlRepository)
    {
        _orderService = orderService;
        _paymentTransactionControlRepository = paymentTransactionControlRepository;
        _environment = environment;
    }

    /// <summary>
    /// Returns the workbook in a new MemoryStream, or null if an exception is thrown while the
    /// sheet is styled and filled. Exceptions from fetching the data, copying the template or
    /// opening it are not caught here and reach the caller.
    /// </summary>
    public virtual async Task<MemoryStream> ExportExcelPaymentsTransactionControlAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
    {
        // Only the Content of the result is used. The same query model later supplies the dates
        // shown in the sheet title, so the title describes the same filter that chose the rows.
        var list = (await _orderService.GetAllPaymentsAsync(applicationId, queryModel)).Content;

        var listControl = new List<PaymentTransactionControlResponseModel>();
        // Lookups run one after another, so listControl keeps the order of the payments, and the
        // row pairs follow that order.
        foreach (var item in list.ToList())
        {
            var transactionControl = await _paymentTransactionControlRepository.FindAsync(applicationId, item.GetTransactionControlId());
            listControl.Add(item.ConvertToPaymentTransactionControlResponseModel(transactionControl));
        }
        var memoryStream = new MemoryStream();

        var sourceFile = Path.Combine(_environment.WebRootPath, "TemplateFile", "2.Template_doi_soat_giao_dich.xlsx");

        // The new Guid makes each copy's path distinct. The copy is overwritten if a file with
        // that name already exists.
        var virtualFile = Path.Combine(_environment.WebRootPath, "TemplateFile", $"2.Template_doi_soat_giao_dich_virtual_{Guid.NewGuid()}.xlsx");

        // Each export has a copy of its own, so concurrent exports never open, overwrite or
        // delete each other's copy.
        System.IO.File.Copy(sourceFile, virtualFile, true);
            // The engine and the file stream are disposed by hand on both the failure path and the
            // success path. The copy is deleted only after fStream is disposed, because the file
            // is held open through that stream.
            var excelEngine = new ExcelEngine();
            excelEngine.Excel.DefaultVersion = ExcelVersion.Xlsx;
            var fStream = new FileStream(virtualFile, FileMode.Open);
            //Read data from excel file. 
            var workbook = excelEngine.Excel.Workbooks.Open(fStream);
            // Any exception from here on cleans up and returns null, so a half-written sheet is
            // never returned.
            try
            {
                //Khai bao sheet
                var worksheet = workbook.Worksheets[0];

                #region Tao cac style
                // Tạo style
                var styleRow = CreateStyleTableRow(workbook);
                var styleFont = CreateStyleFontTimesNewRoman(workbook);
                #endregion Tao cac style

                // A1 already holds the template's title, and the date range is appended to that
                // text. For example, with only FromDate set, the title gains just the "from"
                // phrase with that date in local time as dd/MM/yyyy.
                var firstRow = worksheet.Range["A1"];

                if (queryModel.FromDate.HasValue)
                {
                    firstRow.Text += " Từ ngày " + queryModel.FromDate.Value.ToLocalTime().ToString("dd/MM/yyyy");
                }
                if (queryModel.ToDate.HasValue)
                {
                    firstRow.Text += " Đến ngày " + queryModel.ToDate.Value.ToLocalTime().ToString("dd/MM/yyyy");
                }

                // With no payments, only the title changes, and the template with its header is
                // still saved and returned.
                if (listControl != null && listControl.Any())
                {
                    for (var index = 0; index < listControl.Count; index++)
                    {
                        var item = listControl[index];
                        // Each payment takes two rows starting at row 3. Cells use index +
                        // indexRow = 2*index + 3 for the payment row and 2*index + 4 for the
                        // control row. So payment 0 fills rows 3 and 4, payment 1 fills rows 5 and
                        // 6, and payment 2 fills rows 7 and 8.
                        var indexRow = index + 3;
                        var indexNextRow = indexRow + 1;

                        worksheet.Range["A" + (index + indexRow)].Text = item?.TransactionId;
                        // Column A shows the transaction id once, merged over both rows of the
                        // pair.
                        worksheet.Range["A" + (index + indexRow) + ":A" + (index + indexNextRow)].Merge();
                        worksheet.Range["A" + (index + indexRow) + ":A" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["A" + (index + indexRow) + ":A" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                        // Column B labels the upper row as the payment's own data; the lower row's
                        // label is written further down.
                        worksheet.Range["B" + (index + indexRow)].Text ="Thông tin thanh toán";
                        worksheet.Range["B" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["B" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                        worksheet.Range["C" + (index + indexRow)].Text = item?.TransactionId;
                        worksheet.Range["C" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["C" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        // The colour test uses == true, so a false flag, a missing
                        // AutoCheckMatchResult or a null item all give red. Both rows of a pair
                        // read the same flag, so a field is coloured the same in both rows.
                        worksheet.Range["C" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.TransactionIdMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["D" + (index + indexRow)].Text = item?.OrderNumber;
                        worksheet.Range["D" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["D" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["D" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.OrderNumberMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["E" + (index + indexRow)].Text = item?.CustomerName;
                        worksheet.Range["E" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["E" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["E" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.CustomerNameMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["F" + (index + indexRow)].Text = item?.Description;
                        worksheet.Range["F" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["F" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["F" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.DescriptionMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // Amount is written as a number rather than text, with thousands grouping
                        // and no decimals, so 1500000 shows as 1,500,000. Unlike the other
                        // columns, the G cells are not given styleRow; their borders are set edge
                        // by edge.
                        worksheet.Range["G" + (index + indexRow)].Number = (double)item?.Amount;
                        worksheet.Range["G" + (index + indexRow)].NumberFormat = "#,##0";
                        worksheet.Range["G" + (index + indexNextRow)].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range["G" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                        worksheet.Range["G" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.AmountMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // The submitted time is converted to the server's local time and shown as
                        // hour:minute, then the date. A missing time leaves the cell empty.
                        worksheet.Range["H" + (index + indexRow)].Text = item?.SubmittedTime.HasValue == true ? item.SubmittedTime.Value.ToLocalTime().ToString("HH:mm, dd/MM/yyyy") : string.Empty;
                        worksheet.Range["H" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["H" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        worksheet.Range["H" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.SubmittedTimeMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // The payment row reads StatusEnumObj.Value directly, so it expects every
                        // payment to have a status. The control row below checks for a missing
                        // record instead.
                        worksheet.Range["I" + (index + indexRow)].Text = TranslatePaymentStatusToVietnamese(item.StatusEnumObj.Value);
                        worksheet.Range["I" + (index + indexRow)].CellStyle = styleRow;
                        worksheet.Range["I" + (index + indexRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        worksheet.Range["I" + (index + indexRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.StatusEnumObjMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;


                        // The lower row holds the reconciliation record's values in the same
                        // columns, C to I, so each field can be read against the one above it.
                        worksheet.Range["B" + (index + indexNextRow)].Text = "Thông tin đối soát";
                        worksheet.Range["B" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["B" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                        // With no TransactionControl, the null-conditional chain writes null
                        // rather than throwing, and the cell is still styled and coloured.
                        worksheet.Range["C" + (index + indexNextRow)].Text = item?.TransactionControl?.TransactionId;
                        worksheet.Range["C" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["C" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["C" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.TransactionIdMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["D" + (index + indexNextRow)].Text = item?.TransactionControl?.OrderNumber;
                        worksheet.Range["D" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["D" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["D" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.OrderNumberMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["E" + (index + indexNextRow)].Text = item?.TransactionControl?.CustomerName;
                        worksheet.Range["E" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["E" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["E" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.CustomerNameMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["F" + (index + indexNextRow)].Text = item?.TransactionControl?.Description;
                        worksheet.Range["F" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["F" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        worksheet.Range["F" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.DescriptionMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // The control amount is written only when it has a value, so a missing
                        // record or amount leaves G empty, though the number format and borders
                        // are still applied.
                        if (item?.TransactionControl?.Amount != null)
                        {
                            worksheet.Range["G" + (index + indexNextRow)].Number = (double)item.TransactionControl.Amount;
                        }
                        worksheet.Range["G" + (index + indexNextRow)].NumberFormat = "#,##0";
                        worksheet.Range["G" + (index + indexNextRow)].CellStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
                        worksheet.Range["G" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                        worksheet.Range["G" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.AmountMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        worksheet.Range["H" + (index + indexNextRow)].Text = item?.TransactionControl?.SubmittedTime.HasValue == true ? item.TransactionControl.SubmittedTime.Value.ToLocalTime().ToString("HH:mm, dd/MM/yyyy") : string.Empty;
                        worksheet.Range["H" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["H" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        worksheet.Range["H" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.SubmittedTimeMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // A missing control record gives an empty status. Otherwise its status
                        // goes through the same translation as the payment row's.
                        worksheet.Range["I" + (index + indexNextRow)].Text = item?.TransactionControl == null ? string.Empty : TranslatePaymentStatusToVietnamese(item.TransactionControl.StatusEnumObj);
                        worksheet.Range["I" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["I" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        worksheet.Range["I" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchResult?.StatusEnumObjMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;


                        // Column J gives the overall verdict, merged over both rows.
                        // AutoCheckMatchAll true gives the matched label in green; false or null
                        // gives the mismatch label in red.
                        worksheet.Range["J" + (index + indexRow) + ":J" + (index + indexNextRow)].Merge();
                        worksheet.Range["J" + (index + indexRow) + ":J" + (index + indexNextRow)].Text = item?.AutoCheckMatchAll == true ? "Khớp thanh toán" : "Lệch thanh toán";
                        worksheet.Range["J" + (index + indexRow) + ":J" + (index + indexNextRow)].CellStyle = styleRow;
                        worksheet.Range["J" + (index + indexRow) + ":J" + (index + indexNextRow)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        worksheet.Range["J" + (index + indexRow) + ":J" + (index + indexNextRow)].CellStyle.Font.Color = item?.AutoCheckMatchAll == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        indexRow += 1;
                    }
                }
            }
            catch (Exception)
            {
                // This cleanup mirrors the success path, so a failed export leaves no template
                // copy behind and hands the caller null instead of a partial workbook.
                excelEngine.Dispose();
                fStream.Dispose();
                System.IO.File.Delete(virtualFile);

                return null;
            }

            // Saving has to come before the engine is disposed, because the workbook belongs to
            // that engine.
            workbook.SaveAs(memoryStream);
            excelEngine.Dispose();
            fStream.Dispose();
            System.IO.File.Delete(virtualFile);

        return memoryStream;
    }

    /// <summary>
    /// Adds a style named "TableRow" to the workbook's style collection: thin borders on all four
    /// edges, Times New Roman 11 pt, wrapped text and vertical centring. It is called once per
    /// opened workbook, and the returned style object is shared by every cell it is assigned to.
    /// </summary>
    private static IStyle CreateStyleTableRow(IWorkbook workbook)
    {
        var styleRow = workbook.Styles.Add("TableRow");

        styleRow.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
        styleRow.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
        styleRow.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
        styleRow.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;

        styleRow.Font.FontName = "Times New Roman";
        styleRow.WrapText = true;
        styleRow.VerticalAlignment = ExcelVAlign.VAlignCenter;
        styleRow.Font.Size = 11;

        return styleRow;
    }

    /// <summary>
    /// Adds a named style that sets only the font, Times New Roman 11 pt, with no borders or
    /// alignment.
    /// </summary>
    private static IStyle CreateStyleFontTimesNewRoman(IWorkbook workbook)
    {
        var styleFontFormat = workbook.Styles.Add("FontTimesNewRoman");
        styleFontFormat.Font.FontName = "Times New Roman";
        styleFontFormat.Font.Size = 11;

        return styleFontFormat;
    }
    
    /// <summary>
    /// Maps five payment statuses to the Vietnamese labels used in column I. Any other value,
    /// including any enum member not listed, falls back to the "unknown" label rather than
    /// throwing.
    /// </summary>
    private string TranslatePaymentStatusToVietnamese(PaymentStatusEnum status) =>
        status switch
        {
            PaymentStatusEnum.Hold => "Tạm hoãn thanh toán",
            PaymentStatusEnum.Pending => "Đang thanh toán",
            PaymentStatusEnum.Failed => "Thanh toán thất bại",
            PaymentStatusEnum.Success => "Đã thanh toán",
            PaymentStatusEnum.Reconciled => "Giao dịch đã đối soát",
            _ => "Không xác định"
        };
}
