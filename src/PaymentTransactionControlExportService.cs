/*
 * Builds a reconciliation spreadsheet for an application's payments. Each payment from the order
 * service is paired with the transaction-control record found by the id it carries, converted to a
 * response model, and written into a copy of an xlsx template under the web root. Each payment
 * becomes a two-row block: the upper row holds the payment's own values and the lower row holds
 * the matched record's values, with each compared cell colored by its match flag. The workbook is
 * saved into a memory stream for the caller, and the working copy is deleted.
 */
using GALREVAN.Framework.Common;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.OrderService.Entities.Enums;

namespace GALREVAN.OrderService.Business
{
    public class PaymentTransactionControlExportService : IPaymentTransactionControlExportService
    {
        /// <summary>
        /// Supplies the filtered payment list that drives the export.
        /// </summary>
        private readonly IOrderService _orderService;
        /// <summary>
        /// Looks up one transaction-control record per payment, keyed by application id and the id
        /// the payment carries.
        /// </summary>
        private readonly IPaymentTransactionControlRepository _paymentTransactionControlRepository;
        /// <summary>
        /// Gives the web root path under which the TemplateFile folder holding the template is
        /// found.
        /// </summary>
        private readonly IWebHostEnvironment _environment;

        /// <summary>
        /// Takes the three collaborators by injection and only stores them; no work happens until
        /// an export is requested.
        /// </summary>
        public PaymentTransactionControlExportService(IOrderService orderService, IWebHostEnvironment environment, IPaymentTransactionControlRepository paymentTransactionControlRepository)
        {
            _orderService = orderService;
            _paymentTransactionControlRepository = paymentTransactionControlRepository;
            _environment = environment;
        }

        /// <summary>
        /// Returns the filled workbook as a memory stream, or null when writing the cells throws.
        /// Failures in fetching data, copying the template or opening the workbook happen before
        /// the try block and reach the caller instead.
        /// </summary>
        public virtual async Task<MemoryStream> ExportExcelPaymentsTransactionControlAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
        {
            // The same query model both filters the payments here and supplies the optional date
            // range shown in the sheet header.
            var payments = await _orderService.GetAllPaymentsAsync(applicationId, queryModel);

            var models = new List<PaymentTransactionControlResponseModel>();

            // Records are fetched one at a time, awaited in sequence. The order of models, and so
            // of row blocks in the sheet, follows the order of payments.Content.
            foreach (var entity in payments.Content.ToList())
            {
                // The lookup result is passed on as is. The lower-row writes below reach the
                // record through null-conditional access, so a missing record leaves blank cells
                // there.
                var transactionControl = await _paymentTransactionControlRepository.FindAsync(applicationId, entity.GetTransactionControlId());

                models.Add(entity.ConvertToPaymentTransactionControlResponseModel(transactionControl));
            }

            var memoryStream = new MemoryStream();
            var webRootPath = _environment.WebRootPath;
            // The template name is fixed, so the export fails at the copy step if this file is not
            // present under the web root.
            var file = Path.Combine(webRootPath, "TemplateFile", "2.Template_doi_soat_giao_dich.xlsx");
            // A new Guid in the file name gives each export its own working file.
            var excelFileStreamPath = Path.Combine(webRootPath, "TemplateFile", $"2.Template_doi_soat_giao_dich_virtual_{Guid.NewGuid()}.xlsx");
            // The template is copied to a working file of this export's own and opened from there,
            // so the template on disk is never written to and concurrent exports never share a
            // working file.
            File.Copy(file, excelFileStreamPath, true);

            // The engine is disposed on both the success path and the catch path, together with
            // the file stream that holds the working copy open.
            var engine = new ExcelEngine();
            engine.Excel.DefaultVersion = ExcelVersion.Xlsx;
            var excelFileStream = new FileStream(excelFileStreamPath, FileMode.Open);
            var workBook = engine.Excel.Workbooks.Open(excelFileStream);

            try
            {
                var sheet = workBook.Worksheets[0];
                // Registers a named style with thin borders on all four edges, 11-point Times New
                // Roman, wrapped text and vertical centering. Most cells below are assigned this
                // style.
                var tableRow = CreateStyleTableRow(workBook);
                // Adds a second named style to the workbook. The returned style is not kept by
                // this method.
                CreateStyleFontTimesNewRoman(workBook);

                var range = sheet.Range["A1"];
                // Appends to whatever text the template already has in A1. Both dates are
                // converted to local time and shown as dd/MM/yyyy, and a missing date adds
                // nothing.
                if (queryModel.FromDate.HasValue) range.Text = $"{range.Text}" + $" Từ ngày " + queryModel.FromDate.Value.ToLocalTime().ToString("dd/MM/yyyy");
                if (queryModel.ToDate.HasValue) range.Text = $"{range.Text}" + $" Đến ngày " + queryModel.ToDate.Value.ToLocalTime().ToString("dd/MM/yyyy");

                // With no payments, only the header in A1 changes and the template's other rows
                // are saved unchanged.
                if (models != null && models.Any())
                {
                    for (int i = 0; i < models.Count; i++)
                    {
                        var element = models[i];
                        // Cell addresses use i + row, which is 2i + 3, and i + rowMerge, which is
                        // 2i + 4. So payment 0 fills rows 3 and 4, payment 1 fills rows 5 and 6,
                        // and each payment takes two consecutive rows starting at row 3.
                        var row = i + 3;
                        var rowMerge = row + 1;

                        sheet.Range[$"A{i + row}"].Text = element?.TransactionId;
                        // Column A is merged across both rows of the block, so the transaction id
                        // appears once per payment.
                        sheet.Range[$"A{i + row}:A{i + rowMerge}"].Merge();
                        sheet.Range[$"A{i + row}:A{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"A{i + row}:A{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                        sheet.Range[$"B{i + row}"].Text = @"Thông tin thanh toán";
                        sheet.Range[$"B{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"B{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                        sheet.Range[$"C{i + row}"].Text = element?.TransactionId;
                        sheet.Range[$"C{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"C{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        // A cell turns green only when its match flag is true. A false flag, or a
                        // missing match result, gives red.
                        sheet.Range[$"C{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.TransactionIdMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"D{i + row}"].Text = element?.OrderNumber;
                        sheet.Range[$"D{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"D{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"D{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.OrderNumberMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"E{i + row}"].Text = element?.CustomerName;
                        sheet.Range[$"E{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"E{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"E{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.CustomerNameMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"F{i + row}"].Text = element?.Description;
                        sheet.Range[$"F{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"F{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"F{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.DescriptionMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // The amount column is not given the TableRow style. It gets only a number
                        // format with thousands separators, right alignment and explicit borders.
                        sheet.Range[$"G{i + row}"].Number = (double)element?.Amount;
                        sheet.Range[$"G{i + row}"].NumberFormat = "#,##0";
                        // This sets the bottom border of the lower amount cell, while the upper
                        // cell keeps the template's own borders.
                        sheet.Range[$"G{i + rowMerge}"].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                        sheet.Range[$"G{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                        sheet.Range[$"G{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.AmountMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // Missing times give an empty cell. Present times are shown in local time
                        // as hour:minute followed by day/month/year.
                        sheet.Range[$"H{i + row}"].Text = element?.SubmittedTime.HasValue == true ? element.SubmittedTime.Value.ToLocalTime().ToString("HH:mm, dd/MM/yyyy") : string.Empty;
                        sheet.Range[$"H{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"H{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        sheet.Range[$"H{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.SubmittedTimeMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // Maps the payment's status through the translation method below, reading
                        // the nullable status through .Value.
                        sheet.Range[$"I{i + row}"].Text = TranslatePaymentStatusToVietnamese(element.StatusEnumObj.Value);
                        sheet.Range[$"I{i + row}"].CellStyle = tableRow;
                        sheet.Range[$"I{i + row}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        sheet.Range[$"I{i + row}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.StatusEnumObjMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // The lower row repeats the same columns for the transaction-control
                        // record. Its cells use the same match flags as the upper row, so each
                        // pair of cells in a column shares one color.
                        sheet.Range[$"B{i + rowMerge}"].Text = @"Thông tin đối soát";
                        sheet.Range[$"B{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"B{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                        sheet.Range[$"C{i + rowMerge}"].Text = element?.TransactionControl?.TransactionId;
                        sheet.Range[$"C{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"C{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"C{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.TransactionIdMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"D{i + rowMerge}"].Text = element?.TransactionControl?.OrderNumber;
                        sheet.Range[$"D{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"D{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"D{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.OrderNumberMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"E{i + rowMerge}"].Text = element?.TransactionControl?.CustomerName;
                        sheet.Range[$"E{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"E{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"E{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.CustomerNameMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"F{i + rowMerge}"].Text = element?.TransactionControl?.Description;
                        sheet.Range[$"F{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"F{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        sheet.Range[$"F{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.DescriptionMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // A missing record or amount is written as 0. Otherwise the amount is
                        // converted to text and parsed back into a double.
                        sheet.Range[$"G{i + rowMerge}"].Number = double.Parse(element.TransactionControl?.Amount == null ? "0" : element.TransactionControl.Amount.Value.ToString());
                        sheet.Range[$"G{i + rowMerge}"].NumberFormat = "#,##0";
                        sheet.Range[$"G{i + rowMerge}"].CellStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
                        sheet.Range[$"G{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                        sheet.Range[$"G{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.AmountMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        sheet.Range[$"H{i + rowMerge}"].Text = element?.TransactionControl?.SubmittedTime.HasValue == true ? element.TransactionControl.SubmittedTime.Value.ToLocalTime().ToString("HH:mm, dd/MM/yyyy") : string.Empty;
                        sheet.Range[$"H{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"H{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        sheet.Range[$"H{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.SubmittedTimeMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // A missing record leaves the status cell empty instead of showing the
                        // fallback text.
                        sheet.Range[$"I{i + rowMerge}"].Text = element?.TransactionControl == null ? string.Empty : TranslatePaymentStatusToVietnamese(element.TransactionControl.StatusEnumObj);
                        sheet.Range[$"I{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"I{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        sheet.Range[$"I{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchResult?.StatusEnumObjMatch == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;

                        // Column J is merged over the block and shows the overall verdict, green
                        // or red by AutoCheckMatchAll.
                        sheet.Range[$"J{i + row}:J{i + rowMerge}"].Merge();
                        sheet.Range[$"J{i + row}:J{i + rowMerge}"].Text = element?.AutoCheckMatchAll == true ? "Khớp thanh toán" : "Lệch thanh toán";
                        sheet.Range[$"J{i + row}:J{i + rowMerge}"].CellStyle = tableRow;
                        sheet.Range[$"J{i + row}:J{i + rowMerge}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        sheet.Range[$"J{i + row}:J{i + rowMerge}"].CellStyle.Font.Color = element?.AutoCheckMatchAll == true ? ExcelKnownColors.Green : ExcelKnownColors.Red;
                    }
                }
            }
            catch (Exception)
            {
                // On failure the working copy is closed and deleted before null is returned, so no
                // temporary file is left behind.
                engine.Dispose();
                excelFileStream.Dispose();

                File.Delete(excelFileStreamPath);

                return null;
            }

            // Saving writes into the memory stream created earlier. The stream stays open and
            // becomes the caller's to manage.
            workBook.SaveAs(memoryStream);

            engine.Dispose();
            excelFileStream.Dispose();

            // The working file can be deleted only after the file stream is disposed, which is why
            // disposal comes first.
            File.Delete(excelFileStreamPath);

            return memoryStream;
        }

        private static IStyle CreateStyleTableRow(IWorkbook workbook)
        {
            // The style is added under a fixed name. Each export opens a fresh copy of the
            // template, so the name is registered once per workbook.
            var result = workbook.Styles.Add("TableRow");
            result.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
            result.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            result.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
            result.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
            result.Font.FontName = "Times New Roman";
            result.WrapText = true;
            result.VerticalAlignment = ExcelVAlign.VAlignCenter;
            result.Font.Size = 11;
            return result;
        }

        /// <summary>
        /// Sets only the font name and size on a new named style, without borders or alignment.
        /// </summary>
        private static IStyle CreateStyleFontTimesNewRoman(IWorkbook workbook)
        {
            var result = workbook.Styles.Add("FontTimesNewRoman");
            result.Font.FontName = "Times New Roman";
            result.Font.Size = 11;
            return result;
        }

        /// <summary>
        /// Maps each known payment status to a fixed label, and any other value falls to the
        /// default label. It serves both the payment row and the transaction-control row.
        /// </summary>
        private string TranslatePaymentStatusToVietnamese(PaymentStatusEnum status)
        {
            switch (status)
            {
                case PaymentStatusEnum.Hold:
                    return "Tạm hoãn thanh toán";
                case PaymentStatusEnum.Pending:
                    return "Đang thanh toán";
                case PaymentStatusEnum.Failed:
                    return "Thanh toán thất bại";
                case PaymentStatusEnum.Success:
                    return "Đã thanh toán";
                case PaymentStatusEnum.Reconciled:
                    return "Giao dịch đã đối soát";
                default:
                    return "Không xác định";
            }
        }
    }
}
