   /*
    * Groups the order cutoff times of each branch with a current time and two online purchase
    * objects, so they can be passed around as one value.
    */
   namespace SelroTro.MotoDB.NadrzednoscFilii.Models {
    using System;

   /// <summary>
   /// One cutoff time of one branch, tagged OnStock or NoStock;
   /// BranchRepository.GetSelectedDateTimes creates two of these per branch.
   /// </summary>
   public class BranchOrderDateTimes {
      public DateRestrictions RestrictionName { get; set; }
      public DateTime? DateTime { get; set; }
      public int BranchId { get; set; }
   }

   public class BranchOrderDTO {
      public System.Collections.Generic.List<BranchOrderDateTimes> GetSelectedDateTimes;
      public DateTime Now;
      public SelroTro.MotoDB.Online.PurchaseProductsOnlineCommandHandler PP;
      public SelroTro.MotoDB.Online.PurchaseProductOnlineCommandExtension PPO;

    // Methods
    public BranchOrderDTO(System.Collections.Generic.List<BranchOrderDateTimes> getSelectedDateTimes, DateTime now, SelroTro.MotoDB.Online.PurchaseProductsOnlineCommandHandler pp, SelroTro.MotoDB.Online.PurchaseProductOnlineCommandExtension ppo) {
      GetSelectedDateTimes = getSelectedDateTimes;
      Now = now;
      PP = pp;
      PPO = ppo;
   }
   }
}
