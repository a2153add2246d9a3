/*
 * Picks one constant entry for a branch and a document type from a list deserialized from JSON.
 * The type comes first: if any entry has the requested type, only those entries are searched, and
 * the "DEFAULT" entries are searched only when none has that type. Within the chosen set, an exact
 * branch match wins over branch 0.
 */
using OptiSync.Enums;
using OptiSync.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace SelroTro.MotoDB.OptiSync.Repository.MethodsConsts
{
    public class MethodConstSettings
    {
		public MPInterface MPInterface { get; set; }
		public IEnumerable<MethodConstValue> Consts { get; set; }

		public bool IsFilled => Consts != null && Consts.Count() != 0;
		/// <summary>
		/// Example: with entries (F,0) and (DEFAULT,3), a request for branch 3 and type F returns
		/// (F,0), because type F entries exist. If F entries existed but none had branch 3 or 0,
		/// the result would be null.
		/// </summary>
		public MethodConstValue GetConstValue(int branchId = DEFAULT_VALUE, string type = DEFAULT_VALUE_STRING)
		{
			if(Consts == null || Consts.Count() == 0)
            {
				return null;
            }
			MethodConstValue value = null;

			var valuesWithSpecifyType = Consts.Where(x => x.Type.Equals(type));
			var valuesWithDefaultType = Consts.Where(x => x.Type.Equals(DEFAULT_VALUE_STRING));
			if (valuesWithSpecifyType != null && valuesWithSpecifyType.Count() != 0)
			{
				value = valuesWithSpecifyType.FirstOrDefault(x => x.BranchId == branchId);
				if (value == null)
				{
					value = valuesWithSpecifyType.FirstOrDefault(x => x.BranchId.Equals(DEFAULT_VALUE));
				}
			}else if (valuesWithDefaultType != null && valuesWithDefaultType.Count() != 0)
            {
				value = valuesWithDefaultType.FirstOrDefault(x => x.BranchId == branchId);
				if (value == null)
				{
					value = valuesWithDefaultType.FirstOrDefault(x => x.BranchId.Equals(DEFAULT_VALUE));
				}
			}
			return value;
		}

		/// <summary>
		/// Returns null for null or empty input; otherwise hands the string to the ToObject helper.
		/// </summary>
		public static List<MethodConstSettings> FromJson(string data)
		{
			if (string.IsNullOrEmpty(data)) { return null; }

			return data.ToObject<List<MethodConstSettings>>();
		}

		public const int DEFAULT_VALUE = 0;
		public const string DEFAULT_VALUE_STRING = "DEFAULT";

	}
}
