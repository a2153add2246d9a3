/*
 * Hands out one turnover calculator per document type, created on first request and cached in
 * _calculators, so every caller asking for the same type shares one instance. All created
 * calculators share the injected margin and purchase-worth calculators.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators {
    public class TurnoverCalculatorFactory : ITurnoverCalculatorFactory {
        readonly IMarginCalculator _marginCalculator;

        readonly IPurchaseWorthCalculator _purchaseWorthCalculator;

        readonly IDictionary<DocumentType, ITurnoversCalculator> _calculators = new Dictionary<DocumentType, ITurnoversCalculator>();

        public TurnoverCalculatorFactory(IMarginCalculator marginCalculator, IPurchaseWorthCalculator purchaseWorthCalculator) {
            _marginCalculator = marginCalculator;
            _purchaseWorthCalculator = purchaseWorthCalculator;
        }

        public ITurnoversCalculator GetCalculator(DocumentType type) {
            if (!_calculators.ContainsKey(type)) {
                _calculators[type] = CreateCalculator(type);
            }
            return _calculators[type];
        }

        /// <summary>
        /// SA builds its calculator from the cached KFA and KKF instances, fetched through
        /// GetCalculator, so those entries are created first if absent. The casts hold because this
        /// switch creates exactly those types for those keys.
        /// </summary>
        ITurnoversCalculator CreateCalculator(DocumentType type) {
            switch (type) {
              case DocumentType.FA: return new InvoiceTurnoversCalculator(_marginCalculator, _purchaseWorthCalculator);
                case DocumentType.KF: return new ReceiptTurnoversCalculator(_marginCalculator, _purchaseWorthCalculator);
                case DocumentType.KFA: return new InvoiceCorrectionTurnoversCalculator(_marginCalculator, _purchaseWorthCalculator);
                case DocumentType.KKF: return new ReceiptCorrectionTurnoversCalculator(_marginCalculator, _purchaseWorthCalculator);
                case DocumentType.SA: return new CancelledDocumentTurnoversCalculator((InvoiceCorrectionTurnoversCalculator)GetCalculator(DocumentType.KFA), (ReceiptCorrectionTurnoversCalculator)GetCalculator(DocumentType.KKF));
            }
            // An unsupported type throws here, before anything is cached.
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
