/*
 * Validates contractor and address models before they are created or updated. Every problem goes
 * into one newline-separated string, which is empty when nothing failed. Each check first runs
 * DataAnnotations validation on all properties, then adds rules the attributes can't express, such
 * as database lookups for a short name or NIP that is already taken. Contractor validation calls
 * the matching address validation for each address that is present, and address messages are
 * prefixed with a Polish label from GetAddressTypeString. Further helpers map an address type to a
 * one-letter code and decide whether an address holds no data.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Text;
using SelroTro.MotoDB.Kontrahent.Commands;
using SelroTro.MotoCls;

namespace SelroTro.MotoDB.Extensions
{
    public static class ECommerceExtension
    {
        /// <summary>
        /// A null contractor returns a fixed message instead of throwing. Otherwise the errors come
        /// in this order: the short-name clash, then attribute errors, then each present address's
        /// own errors, each line ending in a newline.
        /// </summary>
        public static string ValidateForUpdate(this SelroTro.MotoCls.Models.Contractor.Contractor contractor)
        {
            if (contractor == null)
            {
                return "Brak danych kontrahenta";
            }

            ValidationContext validationContext = new ValidationContext(contractor, null, null);
            List<ValidationResult> validationResults = new List<ValidationResult>();
            Validator.TryValidateObject(contractor, validationContext, validationResults, true);
            StringBuilder errorsStringBuilder = new StringBuilder();

            // The database lookup runs only when the short name is not blank, and it gets the
            // contractor's Id along with the name; a false result adds the error.
            if (!string.IsNullOrWhiteSpace(contractor.ShortName) && new ContractorECommerceDBCommands().CheckContractorShortNameCanBeUpdated(contractor.ShortName, contractor.Id) == false)
            {
                errorsStringBuilder.AppendLine("Nazwa skrócona Kontrahenta (ShortName) - Już istnieje ! Wybierz inną unikalną, aby uaktualnić kartotekę. ");
            }

            if (validationResults != null)
            {
                // A required-field error on CommonAddress is dropped only when its text matches
                // the Polish or English default wording exactly, so other CommonAddress errors
                // still appear. SingleOrDefault throws if more than one result names
                // CommonAddress.
                if (validationResults.Any(x => x.MemberNames.Contains("CommonAddress")))
                {
                    var commonAddressError = validationResults.Where(x => x.MemberNames.Contains("CommonAddress"))
                        .SingleOrDefault();

                    if (commonAddressError.ErrorMessage == "Pole CommonAddress jest wymagane." || commonAddressError.ErrorMessage == "The CommonAddress field is required.")
                    {
                        validationResults.Remove(commonAddressError);
                    }
                }
            }

            foreach (ValidationResult result in validationResults)
            {
                // Several member names are joined by spaces before the message, e.g. members Name
                // and Email with message X give the line "Name Email: X".
                errorsStringBuilder.AppendLine(result.MemberNames
                    .Aggregate((@partial, word) => @partial + " " + word) + ": " + result.ErrorMessage);
            }

            // Nested address errors already end in newlines, so Append keeps one error per line.
            if (contractor.CommonAddress != null)
            {
                errorsStringBuilder.Append(contractor.CommonAddress.ValidateForUpdate(SelroTro.MotoCls.Models.Entities.AddressType.COMMON));
            }

            if (contractor.InvoiceAddress != null)
            {
                errorsStringBuilder.Append(contractor.InvoiceAddress.ValidateForUpdate(SelroTro.MotoCls.Models.Entities.AddressType.INVOICE));
            }

            if (contractor.DeliveryAddress != null)
            {
                errorsStringBuilder.Append(contractor.DeliveryAddress.ValidateForUpdate(SelroTro.MotoCls.Models.Entities.AddressType.DELIVERY));
            }

            return errorsStringBuilder.ToString();
        }

        /// <summary>
        /// Validates one address with its attributes only and labels each line, e.g. "Adres
        /// Dostawy: City: message". An empty string means no errors.
        /// </summary>
        public static string ValidateForUpdate(this SelroTro.MotoCls.Models.Entities.AddressBase address, SelroTro.MotoCls.Models.Entities.AddressType addressType)
        {
            var addressTypeString = GetAddressTypeString(addressType);

            ValidationContext validationContext = new ValidationContext(address, null, null);
            List<ValidationResult> validationResults = new List<ValidationResult>();
            Validator.TryValidateObject(address, validationContext, validationResults, true);

            StringBuilder errorsStringBuilder = new StringBuilder();

            foreach (ValidationResult result in validationResults)
            {
                errorsStringBuilder.AppendLine(addressTypeString + ": " + result.MemberNames
                    .Aggregate((@partial, word) => @partial + " " + word) + ": " + result.ErrorMessage);
            }

            return errorsStringBuilder.ToString();
        }

        /// <summary>
        /// Unknown enum values fall to the default branch and label errors as UNKNOWN.
        /// </summary>
        private static string GetAddressTypeString(SelroTro.MotoCls.Models.Entities.AddressType addressType)
        {
            switch (addressType)
            {
                case SelroTro.MotoCls.Models.Entities.AddressType.COMMON:
                    return "Adres Ogólny";
                case SelroTro.MotoCls.Models.Entities.AddressType.INVOICE:
                    return "Adres Rozliczenia";
                case SelroTro.MotoCls.Models.Entities.AddressType.DELIVERY:
                    return "Adres Dostawy";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// DELIVERY maps to 'D' and INVOICE to 'I'; COMMON and any other value share 'C'.
        /// </summary>
        public static char ToChar(this SelroTro.MotoCls.Models.Entities.AddressType addressType)
        {
            switch (addressType)
            {
                case SelroTro.MotoCls.Models.Entities.AddressType.DELIVERY:
                    return 'D';
                case SelroTro.MotoCls.Models.Entities.AddressType.INVOICE:
                    return 'I';
                default:
                    return 'C';
            }
        }

        /// <summary>
        /// Creation is stricter than update: Name, ShortName, Email and CommonAddress must be
        /// non-null, a short name or NIP already on record is rejected, and the CommonAddress
        /// required error is not filtered out.
        /// </summary>
        public static string ValidateForCreate(this SelroTro.MotoCls.Models.Contractor.Contractor contractor)
        {
            if (contractor == null)
            {
                return "Brak danych kontrahenta";
            }

            ValidationContext validationContext = new ValidationContext(contractor, null, null);
            List<ValidationResult> validationResults = new List<ValidationResult>();
            Validator.TryValidateObject(contractor, validationContext, validationResults, true);
            StringBuilder errorsStringBuilder = new StringBuilder();

            foreach (ValidationResult result in validationResults)
            {
                // Empty CyvedorNumber or FiksNumber is tolerated on create; only that exact
                // message is dropped for those members.
                if (!((result.MemberNames.Contains("CyvedorNumber") || result.MemberNames.Contains("FiksNumber")) && result.ErrorMessage.Equals("Wartość nie może być pusta !")))
                {
                    errorsStringBuilder.AppendLine(result.MemberNames
                    .Aggregate((@partial, word) => @partial + " " + word) + ": " + result.ErrorMessage);
                }
            }

            ContractorECommerceDBCommands contractorECommerceDBCommands = new ContractorECommerceDBCommands();

            // These checks test only for null; an empty string passes them and is left to any
            // attribute checks above.
            if (contractor.Name == null)
            {
                errorsStringBuilder.AppendLine("Nazwa Kontrahneta - wymagana przy zakładaniu kartoteki. ");
            }

            // The existence lookup runs only for a non-null short name, so a null never reaches
            // the database.
            if (contractor.ShortName == null)
            {
                errorsStringBuilder.AppendLine("Nazwa skrócona Kontrahenta - wymagana przy zakładaniu kartoteki. ");
            }
            else if (contractorECommerceDBCommands.ContractorShortNameExists(contractor.ShortName))
            {
                errorsStringBuilder.AppendLine("Nazwa skrócona Kontrahenta - Już istnieje ! Wybierz inną, aby utworzyć nową kartotekę. ");
            }

            if (contractor.Email == null)
            {
                errorsStringBuilder.AppendLine("Brak Adresu Email - wymagany przy zakładaniu kartoteki. ");
            }

            // Null and empty NIP values skip the duplicate lookup, but whitespace-only values
            // still reach it.
            if(contractor.NIP != null && contractor.NIP != "" &&  contractorECommerceDBCommands.ContractorNipExists(contractor.NIP))
                errorsStringBuilder.AppendLine("kontrahent o podanym NIPIE istnieje! ");

            if (contractor.CommonAddress == null)
            {
                errorsStringBuilder.AppendLine("Brak Adresu Ogólnego ! - wymagany przy zakładaniu kartoteki. ");
            }
            else
            {
                errorsStringBuilder.Append(contractor.CommonAddress.ValidateForCreate(SelroTro.MotoCls.Models.Entities.AddressType.COMMON));
            }

            if (contractor.InvoiceAddress != null)
            {
                errorsStringBuilder.Append(contractor.InvoiceAddress.ValidateForCreate(SelroTro.MotoCls.Models.Entities.AddressType.INVOICE));
            }

            if (contractor.DeliveryAddress != null)
            {
                errorsStringBuilder.Append(contractor.DeliveryAddress.ValidateForCreate(SelroTro.MotoCls.Models.Entities.AddressType.DELIVERY));
            }

            return errorsStringBuilder.ToString();
        }

        public static string ValidateForCreate(this SelroTro.MotoCls.Models.Entities.AddressBase address, SelroTro.MotoCls.Models.Entities.AddressType addressType)
        {
            var addressTypeString = GetAddressTypeString(addressType);

            ValidationContext validationContext = new ValidationContext(address, null, null);
            List<ValidationResult> validationResults = new List<ValidationResult>();
            Validator.TryValidateObject(address, validationContext, validationResults, true);

            StringBuilder errorsStringBuilder = new StringBuilder();

            foreach (ValidationResult result in validationResults)
            {
                errorsStringBuilder.AppendLine(addressTypeString + ": " + result.MemberNames
                    .Aggregate((@partial, word) => @partial + " " + word) + ": " + result.ErrorMessage);
            }

            // These null checks run whatever the attribute results were, so one missing field can
            // be reported by both an attribute and this check.
            if (address.Name == null)
            {
                errorsStringBuilder.AppendLine(addressTypeString + ": " + "Pole Name jest wymagane. ");
            }
            if (address.City == null)
            {
                errorsStringBuilder.AppendLine(addressTypeString + ": " + "Pole City jest wymagane. ");
            }
            if (address.PostCode == null)
            {
                errorsStringBuilder.AppendLine(addressTypeString + ": " + "Pole PostCode jest wymagane. ");
            }
            if (address.CountryCode == null)
            {
                errorsStringBuilder.AppendLine(addressTypeString + ": " + "Pole CountryCode jest wymagane. ");
            }

            return errorsStringBuilder.ToString();
        }

        /// <summary>
        /// Null counts as empty. Otherwise an address is empty when street, building, flat, city,
        /// post code and phone are all null or empty.
        /// </summary>
        public static bool IsEmpty(this SelroTro.MotoCls.Models.Entities.AddressBase address)
        {
            if (address == null)
            {
                return true;
            }
            bool isEmpty = string.IsNullOrEmpty(address.StreetName) && string.IsNullOrEmpty(address.BuildingNumber)
                && string.IsNullOrEmpty(address.FlatNumber) && string.IsNullOrEmpty(address.City)
                && string.IsNullOrEmpty(address.PostCode) && string.IsNullOrEmpty(address.PhoneNumber);
            // The ternary yields isEmpty in both branches, so Name has no effect: an address
            // holding only a Name still counts as empty.
            return isEmpty && !string.IsNullOrEmpty(address.Name) ? true : isEmpty;
        }
    }

}
