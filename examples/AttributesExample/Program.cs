using System;
using System.Linq;
using SelroTro.MotoDB;

// Saves two attributes, assigns one to a contractor and prints what the dictionary holds.
// The connection string "MotoDB" comes from App.config. Each run uses a contractor id of its own (from the time).
class Program
{
    static void Main(string[] args)
    {
        string stamp = DateTime.Now.ToString("HHmmss");
        int contractorId = 1000000 + int.Parse(stamp);
        var slowniki = new SVSlowniki();
        slowniki.SaveAttribute("VIP " + stamp);
        slowniki.SaveAttribute("Hurt " + stamp);
        var vip = slowniki.GetAllAttributes().Last(a => a.AttributeName == "VIP " + stamp);
        slowniki.SaveAttributeForContractor(vip.AttributeId, contractorId);

        Console.WriteLine("All attributes:");
        foreach (var a in slowniki.GetAllAttributes())
            Console.WriteLine($"  {a.AttributeId}: {a.AttributeName}");
        Console.WriteLine($"Attributes of contractor {contractorId}:");
        foreach (var a in slowniki.QueryAttributesForContractor(contractorId))
            Console.WriteLine($"  {a.AttributeId}: {a.AttributeName}");
    }
}
