/*
 * Routes a cancelled-document entry to the calculator for its type: CancelledDocumentType FA goes
 * to the injected InvoiceCorrectionTurnoversCalculator and KF to the
 * ReceiptCorrectionTurnoversCalculator. The entry's input and period pass through unchanged, so
 * the result is exactly that calculator's output.
 */
using System;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators {
    public class CancelledDocumentTurnoversCalculator : ITurnoversCalculator {
        readonly InvoiceCorrectionTurnoversCalculator _invoiceCorrectionTurnoversCalculator;

        readonly ReceiptCorrectionTurnoversCalculator _receiptCorrectionTurnoversCalculator;

        public CancelledDocumentTurnoversCalculator(InvoiceCorrectionTurnoversCalculator invoiceCorrectionTurnoversCalculator, ReceiptCorrectionTurnoversCalculator receiptCorrectionTurnoversCalculator) {
            _invoiceCorrectionTurnoversCalculator = invoiceCorrectionTurnoversCalculator;
            _receiptCorrectionTurnoversCalculator = receiptCorrectionTurnoversCalculator;
        }

        public TurnoverCalculationOutput Calculate(TurnoverCalculationInput input, DatePeriod datePeriod) {
            switch (input.CancelledDocumentType) {
                case Ogolne.Consts.DocumentType.FA: return _invoiceCorrectionTurnoversCalculator.Calculate(input, datePeriod);
                case Ogolne.Consts.DocumentType.KF: return _receiptCorrectionTurnoversCalculator.Calculate(input, datePeriod);
            }
            // Reached for a null CancelledDocumentType, which the switch matches to no case, as
            // well as for any type other than FA or KF.
            throw new ArgumentOutOfRangeException();
        }
    }
}
