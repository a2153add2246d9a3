/*
 * Turns an incoming payment record into the right kind of import operation and applies it to the
 * database on a given connection. PaymentFactory copies a Payment into OverPayment,
 * StandardPayment or PaymentToRemove through AutoMapper, based on the overpayment flag and the
 * sign of Gross. Each subtype's ImportPayment returns null on success, or a PostPaymentError whose
 * message names what was not found. ImportPaymentsResponse carries such errors as an array under
 * an XML root element.
 */
using AutoMapper;
using System;

namespace SelroTro.MotoDB.Import
{
    /// <summary>
    /// Maps Payment to each subtype and back, so the factory's copy carries every shared property
    /// into the chosen subclass.
    /// </summary>
    public class MapperProfiles : Profile
    {
        public MapperProfiles()
        {
            CreateMap<Payment, StandardPayment>().ReverseMap();
            CreateMap<Payment, OverPayment>().ReverseMap();
            CreateMap<Payment, PaymentToRemove>().ReverseMap();
        }
    }

    public class OverPayment : Payment
    {
        public override ImportPaymentsResponse.PostPaymentError ImportPayment(Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            var optiSyncMappingRepository = new SelroTro.MotoDB.OptiSync.Repository.OptiSyncMappingRepository();
            // A code that is not a number leaves code at 0, and that 0 is still looked up. A
            // missing mapping yields -1, which is reported as an error.
            int.TryParse(this.ContractorCode, out int code);
            var id = optiSyncMappingRepository.GetOptiSyncMappingData(global::OptiSync.Enums.MPInterface.AddContrahent, code)?.PbrId ?? -1;

            if (id == -1)
            {
                return new ImportPaymentsResponse.PostPaymentError()
                {
                    Message = $"Contractor with {this.ContractorCode} does not exist. Provide correct value"
                };
            }
            // Gross.Value throws if Gross is null. The factory routes here whenever Overpayment is
            // true, whatever Gross holds.
            var gross = Gross.Value;
            SVWierzytelnosc svWierzytelnosc = new SVWierzytelnosc();
            svWierzytelnosc.ZapiszNadplateKontrahenta(id, gross, conn);
            return null;
        }
    }

    public class Payment
    {
        public int DocumentType { get; set; }
        public int? BillingId { get; set; }
        public int BillingLp { get; set; }
        public string CommunicateGuid { get; set; }
        public string TypeOfPaymentSymbol { get; set; }
        public string ForeignDocument { get; set; }
        public int? DocumentSyncId { get; set; }
        public string DocumentSyncType { get; set; }
        public string DocumentDate { get; set; }
        public string ContractorCode { get; set; }
        public decimal? DocumentValue { get; set; }
        public string Currency { get; set; }
        public decimal? Gross { get; set; }
        public string PaymentDate { get; set; }
        public bool? Overpayment { get; set; }

        public override string ToString()
        {
            // The first separator is ';' and the rest are '|', except that DocumentSyncId and
            // DocumentSyncType run together; null values print as empty text.
            return $"{DocumentType};{BillingId}|{BillingLp}|{CommunicateGuid}|{TypeOfPaymentSymbol}|{ForeignDocument}|{DocumentSyncId}{DocumentSyncType}|{DocumentDate}" +
                $"|{ContractorCode}|{DocumentValue}|{Currency}|{Gross}|{PaymentDate}|{Overpayment}";
        }

        /// <summary>
        /// The base type is not importable; the subclasses built by PaymentFactory override this.
        /// </summary>
        public virtual ImportPaymentsResponse.PostPaymentError ImportPayment(Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            throw new NotSupportedException();
        }
    }


    [Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "ImportPaymentsResponse")]
    public class ImportPaymentsResponse
    {
        public PostPaymentError[] Errors { get; set; }
        public class PostPaymentError
        {
            public string Message { get; set; }
        }
    }

    public static class PaymentFactory
    {
        /// <summary>
        /// Built once from MapperProfiles and shared by every call.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(c => c.AddProfile<MapperProfiles>()).CreateMapper();

        /// <summary>
        /// Overpayment true wins over Gross. Otherwise, e.g., Gross -50 gives PaymentToRemove and
        /// 120 gives StandardPayment. A zero or null Gross (Convert.ToDecimal turns null into 0)
        /// reaches the NotSupportedException.
        /// </summary>
        public static Payment GetDetailedPayment(Payment payment)
        {
            if (payment.Overpayment.HasValue)
            {
                if (payment.Overpayment.Value)
                {
                    return Mapper.Map<OverPayment>(payment);
                }
            }
            if (Convert.ToDecimal(payment.Gross) > 0)
            {
                return Mapper.Map<StandardPayment>(payment);
            }
            else if (Convert.ToDecimal(payment.Gross) < 0)
            {
                return Mapper.Map<PaymentToRemove>(payment);
            }
            throw new NotSupportedException("Given case was not implemented");
        }
    }
    public class PaymentToRemove : Payment
    {
        public override ImportPaymentsResponse.PostPaymentError ImportPayment(Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVWierzytelnosc svWierzytelnosc = new SVWierzytelnosc();
            // The cast throws when DocumentSyncId is null, before any lookup runs.
            var debt = svWierzytelnosc.GetDebtByDocumentId(conn, (int)DocumentSyncId);
            if (debt == null)
            {
                return new ImportPaymentsResponse.PostPaymentError()
                {
                    Message = "Given document does not exist"
                };
            }
            // The factory sends only negative Gross here, so its absolute value is the amount used
            // to find the matching debt payment.
            var gross = Math.Abs((decimal)Gross);
            DebtPayment debtPayment = svWierzytelnosc.GetDebtPayment(conn, debt, gross);
            if (debtPayment == null)
            {
                return new ImportPaymentsResponse.PostPaymentError()
                {
                    Message = "Given debt payment does not exist, wrong amount of money has been entered."
                };
            }
            // The debt's new state is worked out from the amounts before UsunSplate is called with
            // it.
            char stateOfDebt = CountIfDebtWasPayedFully(debt.AmountOfMoneyPayed, gross, debt.DebtValue);
            svWierzytelnosc.UsunSplate(debtPayment.Id, debt.Id, stateOfDebt, 0, conn);
            return null;
        }

        /// <summary>
        /// Remaining = |paid| - gross. E.g. with paid 100, gross 100 leaves 0 and gives 'N'. Gross
        /// 40 leaves 60 and gives 'C', or 'T' when |debtValue| is 60. Later checks override earlier
        /// ones, and a negative remainder keeps the default 'C'.
        /// </summary>
        private char CountIfDebtWasPayedFully(decimal AmountOfMoneyPayed, decimal gross, decimal debtValue)
        {
            char stateOfDebt = 'C'; // Częściowo zapłacone
            if (Math.Abs(AmountOfMoneyPayed) - gross == 0)
            {
                stateOfDebt = 'N'; // nie zapłacone
            }
            if (Math.Abs(AmountOfMoneyPayed) - gross > 0)
            {
                stateOfDebt = 'C'; // Częściowo zapłacone
            }
            if (Math.Abs(AmountOfMoneyPayed) - gross == Math.Abs(debtValue))
            {
                stateOfDebt = 'T'; // Całkowicie zapłacone
            }

            return stateOfDebt;
        }
    }
    public class StandardPayment : Payment
    {
        public override ImportPaymentsResponse.PostPaymentError ImportPayment(Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            SVWierzytelnosc svWierzytelnosc = new SVWierzytelnosc();
            // Convert.ToDateTime parses with the current culture, throws on unparseable text and
            // turns a null string into DateTime.MinValue.
            DateTime date = Convert.ToDateTime(this.PaymentDate);

            var debt = svWierzytelnosc.GetDebtByDocumentId(conn, (int)DocumentSyncId);
            if (debt == null)
            {
                return new ImportPaymentsResponse.PostPaymentError()
                {
                    Message = "Given document with name = " + ForeignDocument + " does not exist"
                };
            }
            // The document counts as paid only when Gross equals DocumentValue exactly; if either
            // is null, this line throws.
            bool oplacona = DocumentValue.Value == Gross.Value;
            svWierzytelnosc.ZapiszSplate(debt.Id, (decimal)Gross, (decimal)Gross, date, oplacona, 'T', 0, 1, conn);
            return null;
        }
    }
}
