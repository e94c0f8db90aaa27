/*
 * Tests the payment and reconciliation Excel exports, the reconciliation record repository, the
 * period repository and TransactionControlHelper. Payments are created through the cart, order and
 * payment services, and records and periods go through their repositories. Each exported
 * MemoryStream is reopened with ClosedXML so its cells, merges and font colours can be checked.
 * Expected headings are read from the same template workbooks the exports start from. Expected
 * times are converted to local time by the helpers at the end. Each test builds its own TestHost
 * and disposes it when done.
 */
using System.Globalization;
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Business.Payment.Export;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    /// <summary>
    /// The two Excel exports (read back from the saved xlsx), the reconciliation records
    /// and TransactionControlHelper, the reconciliation periods.
    /// </summary>
    public class ExportReconciliationTests
    {
        /// <summary>
        /// File names of the two templates under wwwroot/TemplateFile; Title reads cell A1 of each
        /// to get the heading an export starts from.
        /// </summary>
        private const string PaymentsTemplate = "1.Template_bao_cao_thong_ke_giao_dich.xlsx";
        private const string ReconciliationTemplate = "2.Template_doi_soat_giao_dich.xlsx";
        /// <summary>
        /// Application every record is saved and queried under; a fresh Guid in its place checks
        /// that lookups stay inside one application.
        /// </summary>
        private static readonly Guid App = TestHost.ApplicationId;
        /// <summary>
        /// UTC reference time for every payment; expected strings convert it to local time, so the
        /// shown day can differ from the UTC day.
        /// </summary>
        private static readonly DateTime Day = new(2024, 5, 10, 3, 0, 0, DateTimeKind.Utc);

        [Fact]
        public async Task PaymentsOfAPeriodAreExportedOneRowEach()
        {
            using var host = new TestHost();
            // The payments fall at Day, at Day plus one day and 20 hours, and at Day plus three
            // days.
            var payments = await SavePaymentsAsync(host,
                ("TX-1", 100000, PaymentStatusEnum.Success, Day),
                ("TX-2", 50000, PaymentStatusEnum.Failed, Day.AddDays(1).AddHours(20)),
                ("TX-3", 1, PaymentStatusEnum.Success, Day.AddDays(3)));

            // Sorting by TransactionId fixes the row order, so TX-1 lands in row 3 and TX-2 in row
            // 4.
            var query = new OrderPaymentQueryModel { FromDate = Day, ToDate = Day.AddDays(1), Sort = "TransactionId" };
            var sheet = Sheet(await host.Get<IPaymentExportService>().ExportExcelPaymentsAsync(App, query));

            // The heading is the template's A1 text followed by the query's from and to dates in
            // local time.
            Assert.Equal($"{Title(PaymentsTemplate)} Từ ngày {LocalDate(Day)} Đến ngày {LocalDate(Day.AddDays(1))}", sheet.Cell("A1").GetString());
            // Every payment belongs to the one order SavePaymentsAsync creates, so both rows show
            // the same order number, read from the OrderNumber metadata field.
            var orderNumber = payments[0].MetadataContentObjs.Single(x => x.FieldName == "OrderNumber").FieldValues;
            // Data starts in row 3, below the template heading. Columns A to G hold transaction,
            // order number, customer, description, amount, local time and status label. Row reads
            // values with the invariant culture, so 100000 has no separators.
            Assert.Equal(new[] { "TX-1", orderNumber, host.User.FullName, "Thanh toan TX-1", "100000", LocalTime(Day), "Đã thanh toán" }, Row(sheet, 3, 7));
            // TX-2 is exported although its time is 20 hours after the exact ToDate, so the end
            // bound reaches past that time.
            Assert.Equal(new[] { "TX-2", orderNumber, host.User.FullName, "Thanh toan TX-2", "50000", LocalTime(Day.AddDays(1).AddHours(20)), "Thanh toán thất bại" }, Row(sheet, 4, 7));
            // The amount cell keeps a numeric format with thousands separators, so 100000 displays
            // as 100,000.
            Assert.Equal("#,##0", sheet.Cell("E3").Style.NumberFormat.Format);
            // Row 5 stays empty, so TX-3, three days after Day, was left out.
            Assert.True(sheet.Row(5).IsEmpty());

            // Exports of several requests at once each work on a copy of their own.
            var both = await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => Task.Run(async () =>
            {
                // Each task resolves the export service from its own scope, as concurrent requests
                // would.
                using var scope = host.Provider.CreateScope();
                return await scope.ServiceProvider.GetRequiredService<IPaymentExportService>().ExportExcelPaymentsAsync(App, query);
            })));
            // Every one of the four workbooks must show TX-2 in A4, the same as the single export
            // above.
            Assert.All(both, x => Assert.Equal("TX-2", Sheet(x).Cell("A4").GetString()));
        }

        [Fact]
        public async Task PaymentsAndTheirRecordsAreExportedTwoRowsEachColouredByMatch()
        {
            using var host = new TestHost();
            // All three payments are on Day. TX-1 gets a fully matching record, TX-2 a record with
            // another amount and description, and TX-3 no record.
            var payments = await SavePaymentsAsync(host,
                ("TX-1", 100000, PaymentStatusEnum.Success, Day),
                ("TX-2", 50000, PaymentStatusEnum.Failed, Day),
                ("TX-3", 70000, PaymentStatusEnum.Success, Day));
            // One period shared by both records; the export query below names no period.
            var period = Guid.NewGuid();
            var agreeing = RecordOf(payments[0], period);
            // The only difference from the payment is two hours on the same day. Row 4 shows the
            // later local time while its colours stay green.
            agreeing.SubmittedTime = Day.AddHours(2);
            var differing = RecordOf(payments[1], period);
            // 40000 against the payment's 50000, plus a new description, make TX-2 differ in those
            // two columns only.
            differing.Amount = 40000;
            differing.Description = "Hoan tien";
            await host.Get<IPaymentTransactionControlRepository>().SaveAsync(App, new[] { agreeing, differing });

            // FromDate equal to ToDate still takes all three payments made at Day.
            var query = new OrderPaymentQueryModel { FromDate = Day, ToDate = Day, Sort = "TransactionId" };
            var sheet = Sheet(await host.Get<IPaymentTransactionControlExportService>().ExportExcelPaymentsTransactionControlAsync(App, query));

            // Same heading rule as the payments export, here with the same date on both sides.
            Assert.Equal($"{Title(ReconciliationTemplate)} Từ ngày {LocalDate(Day)} Đến ngày {LocalDate(Day)}", sheet.Cell("A1").GetString());
            // Each payment takes two rows. The first holds the payment's values and the match
            // label in J. The second holds the record's values, with A and J left empty because
            // those columns are merged over the pair.
            Assert.Equal(new[] { "TX-1", "Thông tin thanh toán", "TX-1", "HD-TX-1", host.User.FullName, "Thanh toan TX-1", "100000", LocalTime(Day), "Đã thanh toán", "Khớp thanh toán" }, Row(sheet, 3, 10));
            Assert.Equal(new[] { "", "Thông tin đối soát", "TX-1", "HD-TX-1", host.User.FullName, "Thanh toan TX-1", "100000", LocalTime(Day.AddHours(2)), "Đã thanh toán", "" }, Row(sheet, 4, 10));
            Assert.Equal(new[] { "TX-2", "Thông tin thanh toán", "TX-2", "HD-TX-2", host.User.FullName, "Thanh toan TX-2", "50000", LocalTime(Day), "Thanh toán thất bại", "Lệch thanh toán" }, Row(sheet, 5, 10));
            Assert.Equal(new[] { "", "Thông tin đối soát", "TX-2", "HD-TX-2", host.User.FullName, "Hoan tien", "40000", LocalTime(Day), "Thanh toán thất bại", "" }, Row(sheet, 6, 10));
            // TX-3 has no record yet: its record row stays empty and the pair shows the mismatch.
            Assert.Equal(new[] { "", "Thông tin đối soát", "", "", "", "", "", "", "", "" }, Row(sheet, 8, 10));
            // J7 is the top cell of TX-3's merged pair, so its mismatch label sits there and not
            // on row 8.
            Assert.Equal("Lệch thanh toán", sheet.Cell("J7").GetString());
            Assert.True(sheet.Row(9).IsEmpty());
            // Columns A and J are merged across each pair, six merges for three payments. The
            // addresses are sorted so the comparison does not depend on the order MergedRanges
            // returns them.
            Assert.Equal(new[] { "A3:A4", "A5:A6", "A7:A8", "J3:J4", "J5:J6", "J7:J8" }, sheet.MergedRanges.Select(x => x.RangeAddress.ToString()).OrderBy(x => x));
            // Columns C to J: G green, R red; the time matches by day only.
            Assert.Equal(new[] { "GGGGGGGG", "GGGGGGGG", "GGGRRGGR", "GGGRRGGR", "RRRRRRRR", "RRRRRRRR" }, Enumerable.Range(3, 6).Select(row => Colours(sheet, row)));

            // The older export of the same workbook, which nothing registers, also keeps TX-3.
            var older = ActivatorUtilities.CreateInstance<Business.PaymentTransactionControlExportService>(host.Scope.ServiceProvider);
            // I8, the record-status cell of the third pair, is written and empty in this export as
            // well.
            Assert.Equal("", Sheet(await older.ExportExcelPaymentsTransactionControlAsync(App, query)).Cell("I8").GetString());
        }

        [Fact]
        public async Task RecordsAreSavedFoundByIdPeriodAndTransactionAndDeleted_HelperWritesAndFindsFiles()
        {
            using var host = new TestHost();
            var repository = host.Get<IPaymentTransactionControlRepository>();
            var period = new TransactionControlPeriodEntity { Id = Guid.NewGuid() };
            // TX-1 and TX-2 share the period and TX-3 has another. Only TX-1 names an original
            // payment, which changes how its id is derived, as the id test below shows.
            var saved = (await repository.SaveAsync(App, new[]
            {
                new OrderFormPaymentTransactionControlEntity { OriginalPaymentId = Guid.NewGuid().ToString(), TransactionId = "TX-1", Amount = 10, PeriodId = period.Id },
                new OrderFormPaymentTransactionControlEntity { TransactionId = "TX-2", Amount = 20, PeriodId = period.Id },
                new OrderFormPaymentTransactionControlEntity { TransactionId = "TX-3", Amount = 30, PeriodId = Guid.NewGuid() },
            })).ToList();

            // Looking up several ids returns exactly the matching records.
            Assert.Equal(new[] { "TX-1", "TX-2" }, (await repository.FindAsync(App, saved.Take(2).Select(x => x.Id))).Select(x => x.TransactionId));
            // The same record id under another application id gives null.
            Assert.Null(await repository.FindAsync(Guid.NewGuid(), saved[0].Id));
            // The period lookup returns the two records of that period and leaves out TX-3.
            Assert.Equal(new[] { "TX-1", "TX-2" }, (await repository.GetAllByPeriodAsync(App, period.Id)).Select(x => x.TransactionId).OrderBy(x => x));
            Assert.Equal(saved[2].Id, (await repository.FindByTransactionIdAsync(App, "TX-3")).Id);

            // One existing id and one unknown id delete and return one record; the unknown id is
            // skipped without an error.
            Assert.Single(await repository.DeleteAsync(App, new[] { saved[1].Id, Guid.NewGuid() }, host.User.UserId));
            Assert.Null(await repository.FindAsync(App, saved[1].Id));
            // After the delete the record is gone from the transaction lookup as well as the id
            // lookup.
            Assert.Null(await repository.FindByTransactionIdAsync(App, "TX-2"));
            Assert.Equal(new[] { "TX-1" }, (await repository.GetAllByPeriodAsync(App, period.Id)).Select(x => x.TransactionId));

            var resultFile = Path.Combine(host.Folder, "result.txt");
            // The second write replaces the file's text instead of appending, so only the last
            // result is kept.
            TransactionControlHelper.WriteTransactionControlResultToFileTxt(resultFile, "2 giao dich, 1 lech");
            TransactionControlHelper.WriteTransactionControlResultToFileTxt(resultFile, "khop");
            Assert.Equal("khop", File.ReadAllText(resultFile));
            var importFolder = Directory.CreateDirectory(Path.Combine(host.Folder, "Import")).FullName;
            // A file for another period in the same folder must not be returned.
            File.WriteAllText(Path.Combine(importFolder, $"doi_soat_{Guid.NewGuid()}.xlsx"), "");
            // Name the helper must find: doi_soat_ plus the period id.
            var importFile = Path.Combine(importFolder, $"doi_soat_{period.Id}.xlsx");
            File.WriteAllText(importFile, "");
            // The helper takes root folder, subfolder, period and extension and returns the full
            // path of the existing file.
            Assert.Equal(importFile, TransactionControlHelper.GetTransactionControlPeriodFilePath(host.Folder, "Import", period, "xlsx"));
            // No csv file exists for the period, so the result is null.
            Assert.Null(TransactionControlHelper.GetTransactionControlPeriodFilePath(host.Folder, "Import", period, "csv"));
        }

        [Fact]
        public async Task PeriodsAreQueriedFoundSavedPatchedAndDeleted()
        {
            using var host = new TestHost();
            var actor = host.User.UserId;
            // Every call goes through InRequest, so each read uses a repository from a fresh
            // scope, as a separate request would.
            var may = await InRequest(host, x => x.SaveAsync(App, Period("Ky 05/2024", "VNPAY", 1, Day), actor));
            var june = await InRequest(host, x => x.SaveAsync(App, Period("Ky 06/2024", "VNPAY", 1, Day.AddMonths(1)), actor));
            var july = await InRequest(host, x => x.SaveAsync(App, Period("Ky 07/2024", "VNPAY", 1, Day.AddMonths(2)), actor));

            // Names descend 07, 06, 05, two per page, so page 2 holds only 05. TotalRecords still
            // counts all three.
            var page = await InRequest(host, x => x.GetAllAsync(App, new() { Type = "VNPAY", Sort = "-Name", CurrentPage = 2, PageSize = 2 }));
            Assert.Equal(3, page.TotalRecords);
            Assert.Equal(new[] { "Ky 05/2024" }, page.Content.Select(x => x.Name));
            Assert.Equal("Ky 06/2024", (await InRequest(host, x => x.FindAsync(App, june.Id))).Name);
            // June's id under an unknown application id gives null.
            Assert.Null(await InRequest(host, x => x.FindAsync(Guid.NewGuid(), june.Id)));

            // Renaming and saving the same object updates it in place; the final list shows the
            // new name and no extra period.
            may.Name = "Ky 05/2024 (sua)";
            await InRequest(host, x => x.SaveAsync(App, may, actor));
            // The first item patches june's status and upload flag by Id. The second item has no
            // Id and comes back as a new period with status 0 and the flag false.
            var patched = await InRequest(host, x => x.PatchUpdateAsync(App, new[]
            {
                new TransactionControlPeriodPatchRequestModel { Id = june.Id, StatusEnumObj = (TransactionControlPeriodStatusEnum)2, IsCompletedUploadFile = true },
                new TransactionControlPeriodPatchRequestModel { Name = "Ky 08/2024", FromDate = Day.AddMonths(3), ToDate = Day.AddMonths(4) },
            }, actor));
            // June keeps its name because the patch left Name unset; only the given fields change.
            Assert.Equal(new[] { ("Ky 06/2024", 2, true), ("Ky 08/2024", 0, false) }, patched.Select(x => (x.Name, x.Status, x.IsCompletedUploadFile)));
            // The patch did not touch may, which keeps the name saved just before.
            Assert.Equal("Ky 05/2024 (sua)", (await InRequest(host, x => x.FindAsync(App, may.Id))).Name);

            Assert.Equal("Ky 07/2024", (await InRequest(host, x => x.FindAsync(App, july.Id))).Name);
            // One existing and one unknown id remove and return one period.
            Assert.Single(await InRequest(host, x => x.DeleteAsync(App, new[] { july.Id, Guid.NewGuid() }, actor)));
            Assert.Null(await InRequest(host, x => x.FindAsync(App, july.Id)));
            // Only periods of this Type are listed, so the period the patch created without a Type
            // is absent.
            var all = await InRequest(host, x => x.GetAllAsync(App, new() { Type = "VNPAY" }));
            // Newest modification first when no sort is given.
            Assert.Equal(new[] { "Ky 06/2024", "Ky 05/2024 (sua)" }, all.Content.Select(x => x.Name));
        }

        [Fact]
        public async Task PeriodQueryFiltersByTypeStatusTextDatesAndCreationDay()
        {
            using var host = new TestHost();
            var repository = host.Get<ITransactionControlPeriodRepository>();
            // Three periods: 05 without Type, 06 with the Type and a metadata field, and 07 with
            // the Type and status 2. Period gives each a 20-day range.
            await repository.SaveAsync(App, Period("Ky 05/2024", null, 1, Day), host.User.UserId);
            var june = Period("Ky 06/2024", "VNPAY", 1, Day.AddMonths(1));
            // JSON metadata whose value the FullTextSearch below finds, although 06's name does
            // not contain it.
            june.MetadataContent = "[{\"FieldName\":\"Bank\",\"FieldValues\":\"ACB\"}]";
            june = await repository.SaveAsync(App, june, host.User.UserId);
            await repository.SaveAsync(App, Period("Ky 07/2024", "VNPAY", 2, Day.AddMonths(2)), host.User.UserId);

            // Name[3..5] takes the two digits after the prefix, so "Ky 06/2024" gives "06".
            // Sorting and joining let each result compare as one string.
            async Task<string> Names(TransactionControlPeriodQueryModel query) =>
                string.Join(",", (await repository.GetAllAsync(App, query)).Content.Select(x => x.Name[3..5]).OrderBy(x => x));

            // An empty query returns only the period without Type. A null Type therefore matches
            // periods that have no Type, not all periods.
            Assert.Equal("05", await Names(new()));
            Assert.Equal("06,07", await Names(new() { Type = "VNPAY" }));
            // Status 2 leaves only 07 among the periods of the Type.
            Assert.Equal("07", await Names(new() { Type = "VNPAY", StatusEnumObj = (TransactionControlPeriodStatusEnum)2 }));
            // The text search looks into metadata values, which matches 06 only.
            Assert.Equal("06", await Names(new() { Type = "VNPAY", FullTextSearch = "ACB" }));
            // List entries are alternatives: a name containing either one matches.
            Assert.Equal("06,07", await Names(new() { Type = "VNPAY", ListTextSearch = new() { "06/", "07/" } }));
            // List search and full-text search must both hold, and no single period has 06/ and
            // 07/ at once.
            Assert.Equal("", await Names(new() { Type = "VNPAY", ListTextSearch = new() { "06/" }, FullTextSearch = "07/" }));
            // FromDate at 23:00 on june's start day still includes june, whose start is earlier
            // that day, so the bound is compared on the date.
            Assert.Equal("06,07", await Names(new() { Type = "VNPAY", FromDate = june.FromDate.Date.AddHours(23) }));
            // One day past june's start leaves only 07.
            Assert.Equal("07", await Names(new() { Type = "VNPAY", FromDate = june.FromDate.AddDays(1) }));
            // ToDate at midnight of june's end day keeps june, whose end time is later that day.
            // It drops 07, which ends a month later.
            Assert.Equal("06", await Names(new() { Type = "VNPAY", ToDate = june.ToDate.Date }));
            // Both were created in this test, so midnight of june's creation day matches both.
            Assert.Equal("06,07", await Names(new() { Type = "VNPAY", CreatedOnDate = june.CreatedOnDate.Value.Date }));
            // A day earlier matches neither, so CreatedOnDate selects a single day and not
            // everything after it.
            Assert.Equal("", await Names(new() { Type = "VNPAY", CreatedOnDate = june.CreatedOnDate.Value.AddDays(-1) }));
        }

        [Fact]
        public async Task RecordIdComesFromPaymentElseTransactionId_SavingUnderItUpdatesTheRecord()
        {
            using var host = new TestHost();
            var repository = host.Get<IPaymentTransactionControlRepository>();
            var payment = new OrderPayment { PaymentId = Guid.NewGuid(), TransactionId = "TX-1" };
            var period = Guid.NewGuid();
            // The first record names its payment and the second does not, so their ids come from
            // different sources.
            var saved = (await repository.SaveAsync(App, new[]
            {
                new OrderFormPaymentTransactionControlEntity { OriginalPaymentId = payment.PaymentId.ToString(), TransactionId = "TX-1", Amount = 10, PeriodId = period },
                new OrderFormPaymentTransactionControlEntity { TransactionId = "TX-2", Amount = 20, PeriodId = period },
            })).ToList();
            // With an original payment id, the record id equals what GetTransactionControlId gives
            // for that payment.
            Assert.Equal(payment.GetTransactionControlId(), saved[0].Id);
            // Without one, the id is the Guid GuidUtils makes from the repository prefix plus the
            // transaction id. A repeated transaction id therefore leads back to the same record,
            // as the last save shows.
            Assert.Equal(GuidUtils.GenerateGuidFromString(IPaymentTransactionControlRepository.PrefixGenerateId + "TX-2"), saved[1].Id);
            Assert.Equal(10, (await repository.FindAsync(App, saved[0].Id)).Amount);

            // Saving under the derived id with amount 15 overwrites the record rather than adding
            // one.
            await repository.SaveAsync(App, new OrderFormPaymentTransactionControlEntity
            {
                Id = payment.GetTransactionControlId(), OriginalPaymentId = payment.PaymentId.ToString(), TransactionId = "TX-1", Amount = 15, PeriodId = period,
            });
            Assert.Equal(15, (await repository.FindAsync(App, saved[0].Id)).Amount);
            Assert.Equal(15, (await repository.FindByTransactionIdAsync(App, "TX-1")).Amount);
            // A new object for the same transaction, as a second import of the file makes it,
            // updates the record too.
            await repository.SaveAsync(App, new OrderFormPaymentTransactionControlEntity { TransactionId = "TX-2", Amount = 25, PeriodId = period });
            // 25 replaces 20 under saved[1]'s id, and the period still holds two records, so the
            // new object did not add one.
            Assert.Equal(25, (await repository.FindAsync(App, saved[1].Id)).Amount);
            Assert.Equal(2, (await repository.GetAllByPeriodAsync(App, period)).Count());
        }

        [Fact]
        public async Task EveryStatusGetsItsVietnameseLabelInBothExports()
        {
            using var host = new TestHost();
            var statuses = new[] { PaymentStatusEnum.Hold, PaymentStatusEnum.Pending, PaymentStatusEnum.Failed, PaymentStatusEnum.Success, PaymentStatusEnum.Reconciled, PaymentStatusEnum.Cancelled };
            // Six payments TX-0 to TX-5, one per status in array order, each with a fully matching
            // record in its own period.
            var payments = await SavePaymentsAsync(host, statuses.Select((x, i) => ($"TX-{i}", 1m, x, Day)).ToArray());
            await host.Get<IPaymentTransactionControlRepository>().SaveAsync(App, payments.Select(x => RecordOf(x, Guid.NewGuid())));
            // Expected labels, index for index with the statuses above.
            var labels = new[] { "Tạm hoãn thanh toán", "Đang thanh toán", "Thanh toán thất bại", "Đã thanh toán", "Giao dịch đã đối soát", "Không xác định" };

            // A query without dates exports every payment here, and the sort keeps TX-0 to TX-5 in
            // status order.
            var query = new OrderPaymentQueryModel { Sort = "TransactionId" };
            var sheet = Sheet(await host.Get<IPaymentExportService>().ExportExcelPaymentsAsync(App, query));
            // The payments export writes the label in column G of rows 3 to 8.
            Assert.Equal(labels, Enumerable.Range(3, 6).Select(row => sheet.Cell(row, 7).GetString()));
            sheet = Sheet(await host.Get<IPaymentTransactionControlExportService>().ExportExcelPaymentsTransactionControlAsync(App, query));
            Assert.Equal(labels.SelectMany(x => new[] { x, x }), Enumerable.Range(3, 12).Select(row => sheet.Cell(row, 9).GetString()));
        }

        [Fact]
        public async Task WithoutPeriodOrPaymentsBothExportsKeepTheTemplateAsItIs()
        {
            using var host = new TestHost();
            // With an empty query and no payments, A1 keeps the template text without the date
            // suffix and row 3 stays empty.
            var sheet = Sheet(await host.Get<IPaymentExportService>().ExportExcelPaymentsAsync(App, new()));
            Assert.Equal(Title(PaymentsTemplate), sheet.Cell("A1").GetString());
            Assert.True(sheet.Row(3).IsEmpty());
            sheet = Sheet(await host.Get<IPaymentTransactionControlExportService>().ExportExcelPaymentsTransactionControlAsync(App, new()));
            Assert.Equal(Title(ReconciliationTemplate), sheet.Cell("A1").GetString());
            Assert.True(sheet.Row(3).IsEmpty());
        }

        /// <summary>
        /// An order from the cart flow of the example, with these payments on its form.
        /// </summary>
        private static async Task<List<OrderPayment>> SavePaymentsAsync(TestHost host, params (string Transaction, decimal Amount, PaymentStatusEnum Status, DateTime Time)[] payments)
        {
            // One item is put in the cart and the cart is converted, giving an order whose first
            // form receives the payments.
            var cartService = host.Get<ICartService>();
            await cartService.AddItemToCartAsync(App, new OrderLineItem { ItemId = "SKU-1", ItemName = "Hosting", Quantity = 1, PlacedPrice = 100000 }, host.User);
            var order = await cartService.ConvertCartToOrder(App, host.User);
            // Invoice numbers and descriptions are built from the transaction id. RecordOf and the
            // expected rows rely on these values.
            var input = payments.Select(x => (IPayment)new OrderPayment
            {
                PaymentId = Guid.NewGuid(), TransactionId = x.Transaction, InvoiceNumber = "HD-" + x.Transaction, CustomerName = host.User.FullName,
                Description = "Thanh toan " + x.Transaction, Amount = x.Amount, StatusEnumObj = x.Status, SubmittedTime = x.Time,
                MetadataContentObjs = new List<MetadataValue> { new() { FieldName = "OrderNumber", FieldValues = order.OrderNumber } },
            }).ToList();
            // Saves through the order service onto the order's first form, which stores the
            // payments with the order.
            var saved = await host.Get<IOrderService>().SaveOrderPaymentsAsync(App, new OrderId(order.Id), new OrderFormId(order.OrderForms.First().OrderFormId), input, host.User);
            // Sorted by transaction id so callers can index payments in transaction order,
            // whatever order the service returns them in.
            return saved.Cast<OrderPayment>().OrderBy(x => x.TransactionId).ToList();
        }

        /// <summary>
        /// The record a provider's file gives for the payment, every field agreeing.
        /// </summary>
        private static OrderFormPaymentTransactionControlEntity RecordOf(OrderPayment payment, Guid periodId) => new()
        {
            OriginalPaymentId = payment.PaymentId.ToString(), TransactionId = payment.TransactionId, OrderNumber = payment.InvoiceNumber,
            CustomerName = payment.CustomerName, Description = payment.Description, Amount = payment.Amount,
            SubmittedTime = payment.SubmittedTime, StatusEnumObj = payment.StatusEnumObj, PeriodId = periodId,
        };

        /// <summary>
        /// Each period spans 20 days from its start; the ToDate filters in the query test rely on
        /// this length.
        /// </summary>
        private static TransactionControlPeriodEntity Period(string name, string type, int status, DateTime from) =>
            new() { Name = name, Type = type, Status = status, FromDate = from, ToDate = from.AddDays(20) };

        /// <summary>
        /// Runs the call in a request scope of its own, as a host handles each request.
        /// </summary>
        private static async Task<T> InRequest<T>(TestHost host, Func<ITransactionControlPeriodRepository, Task<T>> call)
        {
            // The scope and the repository from it are disposed once the call completes.
            using var scope = host.Provider.CreateScope();
            return await call(scope.ServiceProvider.GetRequiredService<ITransactionControlPeriodRepository>());
        }

        private static IXLWorksheet Sheet(MemoryStream stream)
        {
            Assert.NotNull(stream);
            // Rewound before reading because the export may return the stream positioned at its
            // end.
            stream.Position = 0;
            return new XLWorkbook(stream).Worksheet(1);
        }

        /// <summary>
        /// Reads the template from the test output folder, giving the heading before an export
        /// appends dates.
        /// </summary>
        private static string Title(string template) =>
            new XLWorkbook(Path.Combine(AppContext.BaseDirectory, "wwwroot", "TemplateFile", template)).Worksheet(1).Cell("A1").GetString();

        /// <summary>
        /// Invariant culture keeps numbers such as 100000 free of local separators, and blank cells
        /// read as empty strings.
        /// </summary>
        private static string[] Row(IXLWorksheet sheet, int row, int columns) =>
            Enumerable.Range(1, columns).Select(column => sheet.Cell(row, column).Value.ToString(CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// One letter for each of the eight columns C to J; '?' marks a font colour that is neither
        /// green nor red.
        /// </summary>
        private static string Colours(IXLWorksheet sheet, int row) =>
            string.Concat(Enumerable.Range(3, 8).Select(column => sheet.Cell(row, column).Style.Font.FontColor == XLColor.Green ? 'G' : sheet.Cell(row, column).Style.Font.FontColor == XLColor.Red ? 'R' : '?'));

        /// <summary>
        /// Same local day format the exports use in their headings.
        /// </summary>
        private static string LocalDate(DateTime time) => time.ToLocalTime().ToString("dd/MM/yyyy");

        /// <summary>
        /// Same local time and day format the exports write into their time columns.
        /// </summary>
        private static string LocalTime(DateTime time) => time.ToLocalTime().ToString("HH:mm, dd/MM/yyyy");
    }
}
