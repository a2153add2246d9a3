using System;
using System.Linq;
using SelroTro.MotoDB;

// Saves two attributes, assigns one to a contractor, prints what the dictionary holds, then deletes them.
// The connection string "MotoDB" comes from App.config.
class Program
{
    static void Main(string[] args)
    {
        const int contractorId = 1;
        var slowniki = new SVSlowniki();
        string stamp = DateTime.Now.ToString("HHmmss");
        slowniki.SaveAttribute("VIP " + stamp);
        slowniki.SaveAttribute("Hurt " + stamp);
        var saved = slowniki.GetAllAttributes().Where(a => a.AttributeName == "VIP " + stamp || a.AttributeName == "Hurt " + stamp).ToArray();
        var vip = saved.Last(a => a.AttributeName == "VIP " + stamp);
        slowniki.SaveAttributeForContractor(vip.AttributeId, contractorId);

        Console.WriteLine("All attributes:");
        foreach (var a in slowniki.GetAllAttributes())
            Console.WriteLine($"  {a.AttributeId}: {a.AttributeName}");
        Console.WriteLine($"Attributes of contractor {contractorId}:");
        foreach (var a in slowniki.QueryAttributesForContractor(contractorId))
            Console.WriteLine($"  {a.AttributeId}: {a.AttributeName}");

        // Leave the database as it was, so each run shows only its own attributes.
        foreach (var a in saved)
            slowniki.DeleteAttribute(a.AttributeId);
    }
}
