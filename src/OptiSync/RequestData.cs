/*
 * Bundles one entity to send with its record ID, its guid and any existing mapping, taking Method
 * and MPInterface from the entity.
 */
using SelroTro.BelsaLin.OptiSync;
using System;
using OptiSync;
using OptiSync.Enums;

namespace SelroTro.MotoDB.OptiSync
{
	public class RequestData<T> where T : class, IOptiSyncEnity
	{
		public int PbrId { get; set; }
		public Method Method { get; set; }
		public MPInterface MPInterface { get; set; }
		public string Guid { get; set; }
		public T Request { get; set; }

		public OptiSyncMapping Data { get; set; }
        /// <summary>
        /// request must not be null because its methods are called at once, while optiSyncMapping
        /// may be null.
        /// </summary>
        public RequestData(string guid, T request, OptiSyncMapping optiSyncMapping, int pbrId)
        {
			Method = request.GetMethodType();
			MPInterface = request.GetMPInterface();
			Guid = guid;
			PbrId = pbrId;
			Request = request;
			this.Data = optiSyncMapping;
        }

		public bool IsNew
        {
            get
            {
				// True only when no mapping was given.
				return Data == null;
            }
        }

	}
}
