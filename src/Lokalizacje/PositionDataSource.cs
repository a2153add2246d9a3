/*
 * Records where the data for a document position comes from and which position ids go with that
 * source, so WarehouseReturnsLocalization can choose its query. The single-id constructor accepts
 * only an article position, stored as the sale id, or a source-delivery position, stored as the
 * delivery id. Any other source throws. The two-id constructor requires both ids for every source
 * except an article position. An id the constructor does not set stays 0.
 */
using System;

namespace SelroTro.MotoDB.Lokalizacje
{
    public class PositionDataSource
    {
        public int deliveryPositoinId { get; }
        public int salesPositionId { get; }

        public ZrodloDanychPozycji positionSource { get; set; }

        public PositionDataSource(ZrodloDanychPozycji positionSource, int positoinId)
        {
            this.positionSource = positionSource;
            switch (positionSource)
            {
                case ZrodloDanychPozycji.PozycjaArtykulu:
                    this.salesPositionId = positoinId;
                    break;
                case ZrodloDanychPozycji.PozycjaDostawaZrodlo:
                    this.deliveryPositoinId = positoinId;
                    break;
                default :
                    throw new Exception("Błąd parametrów");
            }
        }

        public PositionDataSource(ZrodloDanychPozycji positionSource, int? deliveryPositoinId, int? salesPositionId)
        {
            this.positionSource = positionSource;

            switch (positionSource)
            {
                case ZrodloDanychPozycji.PozycjaArtykulu:
                    break;
                default:
                    if (!salesPositionId.HasValue || !deliveryPositoinId.HasValue)
                    {
                        throw new Exception("Błąd parametrów");
                    }
                    break;
            }

            this.deliveryPositoinId = deliveryPositoinId.GetValueOrDefault();
            this.salesPositionId = salesPositionId.Value;
        }
    }
}
