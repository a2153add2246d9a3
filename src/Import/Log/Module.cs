/*
 * Shapes for importing integration logs. ImportLogResponse serializes under the XML root
 * ImportLogResponse and carries at most one error message. Log holds one entry's status, messages,
 * input and output data, system, method, priority and task details, with dates kept as text and
 * only TaskId numeric.
 */
using System;

namespace SelroTro.MotoDB.Import.Log
{
    [Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "ImportLogResponse")]
    public class ImportLogResponse
    {
        public PostLogError Error { get; set; }
        public class PostLogError
        {
            public string Message { get; set; }
        }
    }
    public class Log
    {
        #region CIS\IO\INTEGRATIONS\LOG

        public string Status { get; set; }

        public string Communicate { get; set; }

        public string Error { get; set; }

        public string OutputData { get; set; }

        public string InputData { get; set; }

        public int TaskId { get; set; }

        public string System { get; set; }

        public string Method { get; set; }

        public string Priority { get; set; }

        public string TaskDate { get; set; }

        public string SynchronizationDate { get; set; }

        #endregion End
    }
}
