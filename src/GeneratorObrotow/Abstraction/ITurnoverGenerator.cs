/*
 * Generates turnovers with shared TurnoverGeneratorParams in three forms: string results
 * aggregated by prefix over a DatePeriod, a run over a DatePeriod with no result, and a
 * TurnoverTotalValue built from the params alone.
 */
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;

namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    public interface ITurnoverGenerator
    {
        string[] GenerateAggregatedByPrefix(DatePeriod datePeriod, TurnoverGeneratorParams @params);
        void Generate(DatePeriod datePeriod, TurnoverGeneratorParams @params);
        TurnoverTotalValue GenerateTotal(TurnoverGeneratorParams @params);        
    }
}
