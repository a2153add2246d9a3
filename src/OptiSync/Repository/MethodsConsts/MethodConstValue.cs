/*
 * One constant entry: a branch, where 0 matches any branch, a type, where "DEFAULT" matches any
 * type, and a JSON payload in Data.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelroTro.MotoDB.OptiSync.Repository.MethodsConsts
{
    public class MethodConstValue
    {
        public int BranchId { get; set; }
		public string Type { get; set; }
		public string Data { get; set; }
	}
}
