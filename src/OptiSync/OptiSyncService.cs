/*
 * Sends local contrahents, invoice documents, correction documents, cash reports and daily regular
 * reports to OptiSync, and keeps a table that maps each local id to the id OptiSync assigned. Each
 * public send method loads credentials, settings and per-interface constant settings, and hands
 * the matching constants to the repository that builds messages. It then builds one RequestData
 * per entity under a single batch guid and posts them in parallel. OK responses are turned into
 * mapping rows. ImportLog runs the reverse path, confirming a mapping from a logged incoming
 * message. Each stage is timed in a TimeLog, which is saved after the run even when preparation or
 * sending throws.
 */
using SelroTro.BelsaLin.OptiSync;
using System;
using System.Collections.Generic;
using System.Linq;
using OptiSync.Enums;
using SelroTro.MotoDB.OptiSync.Repository;
using System.Threading.Tasks;
using SelroTro.MotoDB.OptiSync.Repository.MethodsConsts;
using OptiSync.Dto.Settings;
using OptiSync.Communication;
using OptiSync.Dto.AddContrahent;
using OptiSync;
using SelroTro.MotoDB.OptiSync.Test;
using OptiSync.Dto;
using OptiSync.Dto.AddDocument;
using OptiSync.Dto.AddRaport;
using SelroTro.MotoDB.OptiSync.Repository.DBO;
using SelroTro.MotoDB.Import.Log;
using MPInterface = OptiSync.Enums.MPInterface;

namespace SelroTro.MotoDB.OptiSync
{
    public class OptiSyncService
    {
        /// <summary>
        /// Each repository is created once in the constructor and reused across calls; the send
        /// methods set MethodConstSettings on several of them before building messages, so this
        /// state carries over between calls.
        /// </summary>
        private OptiSyncContrahentRepository _contrahentRepository;
        private OptiSyncSettingsRepository _settingsRepository;
        private OptiSyncMappingRepository _mappingRepository;
        private OptiSyncInvoiceDocumentRepository _invoiceDocumentRepository;
        private OptiSyncInvoiceCorrectionDocumentRepository _invoiceCorrectionDocumentRepository;
        private OptiSyncCashRaportRepository _cashRaportRepository;
        private OptiSyncRegularRaportRepository _regularRaportRepository;
        private OptiSyncIncomingLogRepository _incomingLogRepository;
        /// <summary>
        /// Used by the catch blocks of the send and preparation methods and handed to each
        /// communication object; errors there are logged and not rethrown, so the public send
        /// methods return normally on failure.
        /// </summary>
        ErrorLogger _errorLogger = new ErrorLogger();

        public OptiSyncService()
        {
            _contrahentRepository = new OptiSyncContrahentRepository();
            _settingsRepository = new OptiSyncSettingsRepository();
            _mappingRepository = new OptiSyncMappingRepository();
            _invoiceDocumentRepository = new OptiSyncInvoiceDocumentRepository();
            _invoiceCorrectionDocumentRepository = new OptiSyncInvoiceCorrectionDocumentRepository();
            _cashRaportRepository = new OptiSyncCashRaportRepository();
            _regularRaportRepository = new OptiSyncRegularRaportRepository();
            _incomingLogRepository = new OptiSyncIncomingLogRepository();
        }

        /// <summary>
        /// Errors during setup, preparation or sending are logged and swallowed, and the time log
        /// is still stopped and saved afterwards. Contrahents that fail to load are dropped during
        /// preparation so the rest still go out.
        /// </summary>
        public void AddContrahent(IEnumerable<int> contrahentId)
        {
            var timeLog = new TimeLog(nameof(this.AddContrahent));
            try
            {
                var initTimer = timeLog.AddPart("Initializate");
                var credentials = _settingsRepository.GetCredentials();
                var settings = _settingsRepository.GetSettings();
                var consts = _settingsRepository.GetMethodConstSettings();
                _regularRaportRepository.MethodConstSettings = consts.Where(x => x.MPInterface == MPInterface.AddContrahent).FirstOrDefault();
                // A new communication object is built on each call from freshly read credentials
                // and settings, so changes to them take effect on the next run.
                OptiSyncCommunication communication = new OptiSyncCommunication(credentials, settings, _errorLogger, new OptiSyncMessageLogger());
                initTimer.Stop();

                var prepareMessageTimer = timeLog.AddPart("PrepareMessage");
                var requests = PrepareContrahentRequestMessages(contrahentId);
                prepareMessageTimer.Stop();

                var communicationTimer = timeLog.AddPart("SendAllRequests");
                // Passing communicationTimer makes each entity's timing a child part of
                // SendAllRequests.
                SendRequests(requests, communication, communicationTimer);
                communicationTimer.Stop();

            }
            catch (Exception ex)
            {
                _errorLogger.LogError(nameof(this.AddContrahent), "OptiSyncService - Przygotowanie i wysyłka wiadomości kontrahentów", ex);
            }
            // Stop also closes any part still running, for example one whose own Stop was skipped
            // because an exception jumped to the catch.
            timeLog.Stop();
            _settingsRepository.SaveTimeLog(timeLog, Method.AddContrahent);
        }

        /// <summary>
        /// Runs SendRequest for each item on the thread pool through Parallel.ForEach and returns
        /// only after all of them have finished. The same communication object is passed to every
        /// iteration. When timeLogger is null, no per-entity parts are recorded.
        /// </summary>
        private void SendRequests<T>(IEnumerable<RequestData<T>> requestsData, OptiSyncCommunication optiSyncCommunication, ITimeLogger timeLogger) where T : class, IOptiSyncEnity

        {
            Parallel.ForEach(requestsData, (requestData) =>
            {
                // Named from the request's method type and identifier, so each entity gets its own
                // timing entry under the send timer.
                var innerTimer = timeLogger?.AddPart($"{requestData.Request.GetMethodType()}:{requestData.Request.GetIdentificator()}");
                SendRequest(requestData, optiSyncCommunication, innerTimer);
                innerTimer?.Stop();
            });
        }

        /// <summary>
        /// Sets the call context (method, interface, batch guid) on the communication object, posts
        /// the entity, then stores the mapping from the response. An exception from AddEntity is
        /// not caught here: Parallel.ForEach gathers it into an AggregateException, which the
        /// public method's catch logs. SaveMapping catches its own errors.
        /// </summary>
        private void SendRequest<T>(RequestData<T> requestData, OptiSyncCommunication optiSyncCommunication, ITimeLogger entityTimer) where T : class, IOptiSyncEnity

        {
            optiSyncCommunication.SetData(requestData.Method, requestData.MPInterface, requestData.Guid);
            var communicationTimer = entityTimer?.AddPart("SendRequest");
            var response = optiSyncCommunication.AddEntity(requestData.Request);
            communicationTimer?.Stop();
            var dbTimer = entityTimer?.AddPart("SaveMapping");
            SaveMapping(response, requestData);
            dbTimer?.Stop();
        }

        /// <summary>
        /// Builds one AddContrahent request per id, all sharing one batch guid. When a mapping
        /// already exists, its OptiSync id is copied into DocelowyId, and the mapping is also
        /// stored in the RequestData. A missing contrahent or any repository error is logged with
        /// the id and that id is skipped, so the list can be shorter than the input.
        /// </summary>
        private List<RequestData<global::OptiSync.Dto.AddContrahent.AddContrahentMessage>> PrepareContrahentRequestMessages(IEnumerable<int> contrahentsId)
        {
            var requestsMessages = new List<RequestData<global::OptiSync.Dto.AddContrahent.AddContrahentMessage>>();
            var guid = Guid.NewGuid();
            foreach (var contrahentId in contrahentsId)
            {
                try
                {
                    var message = _contrahentRepository.GetContrahentMessage(contrahentId);
                    if (message == null)
                    {
                        throw new Exception("Cannot read contrahent");
                    }
                    var mapping = _mappingRepository.GetOptiSyncMappingData(MPInterface.AddContrahent, contrahentId);
                    if (mapping != null)
                        message.DocelowyId = mapping.OptiSyncId;
                    requestsMessages.Add(new RequestData<global::OptiSync.Dto.AddContrahent.AddContrahentMessage>(guid.ToString(), message, mapping, contrahentId));
                }
                catch (Exception ex)
                {
                    _errorLogger.LogError(nameof(PrepareContrahentRequestMessages), "Contrahent:" + contrahentId, ex);
                }
            }
            return requestsMessages;
        }

        /// <summary>
        /// documentsId and documentsType are parallel sequences matched by position. If there are
        /// fewer types than ids, ElementAt throws outside the per-document try, and the whole run
        /// is logged and abandoned. SetUpDocumentRepositories runs before preparation so that the
        /// invoice and correction repositories hold their interface constants.
        /// </summary>
        public void AddDocument(IEnumerable<int> documentsId, IEnumerable<char> documentsType)
        {
            var timeLog = new TimeLog(nameof(AddDocument));
            try
            {
                var initTimer = timeLog.AddPart("Initializate");
                var credentials = _settingsRepository.GetCredentials();
                var settings = _settingsRepository.GetSettings();
                var consts = _settingsRepository.GetMethodConstSettings();
                SetUpDocumentRepositories(consts);
                OptiSyncCommunication communication = new OptiSyncCommunication(credentials, settings, _errorLogger, new OptiSyncMessageLogger());
                initTimer.Stop();

                var prepareMessageTimer = timeLog.AddPart("PrepareMessage");
                var requests = PrepareDocumentRequestMessages(documentsId, documentsType, prepareMessageTimer);
                prepareMessageTimer.Stop();

                var communicationTimer = timeLog.AddPart("OptiSyncCommunication-SendRequest");
                SendRequests(requests, communication, communicationTimer);
                communicationTimer.Stop();
            }
            catch (Exception ex)
            {
                _errorLogger.LogError(nameof(AddDocument), "OptiSyncService - Przygotowanie i wysyłka wiadomości dokumentów", ex);
            }
            timeLog.Stop();
            _settingsRepository.SaveTimeLog(timeLog, Method.AddDocument);
        }

        /// <summary>
        /// Keeps only documents that have no mapping yet under their type's interface and sends
        /// them through AddDocument. For example, ids [5, 6] with types ['F', 'K'], where only 6
        /// has a correction mapping, sends only (5, 'F'). A type letter outside F, K, G and T makes
        /// GetDocumentMPInterface throw, and with no catch here the call aborts before anything is
        /// sent.
        /// </summary>
        public void SendOnlyNewDocument(IEnumerable<int> documentsId, IEnumerable<char> documentsType)
        {
            var documentsToSend = new List<Tuple<int, char>>();
            for (var i = 0; i < documentsId.Count(); ++i)
            {
                int docId = documentsId.ElementAt(i);
                char docType = documentsType.ElementAt(i);
                var mapping = _mappingRepository.GetOptiSyncMappingData(GetDocumentMPInterface(docType), docId);
                if (mapping == null)
                {
                    documentsToSend.Add(new Tuple<int, char>(docId, docType));
                }
            }
            AddDocument(documentsToSend.Select(x => x.Item1), documentsToSend.Select(x => x.Item2));
        }

        /// <summary>
        /// Follows the contrahent builder, except that the message repository and the mapping
        /// interface are chosen by the type letter. Each document gets its own timing part named by
        /// type letter plus id, so 'F' with 12 gives "F12".
        /// </summary>
        private List<RequestData<AddDocumentMessage>> PrepareDocumentRequestMessages(IEnumerable<int> documentsId, IEnumerable<char> documentsType, ITimeLogger timeLogger)
        {
            var requestsMessages = new List<RequestData<AddDocumentMessage>>();
            var guid = Guid.NewGuid();
            for (var i = 0; i < documentsId.Count(); ++i)
            {
                int docId = documentsId.ElementAt(i);
                char docType = documentsType.ElementAt(i);
                var innerTimer = timeLogger.AddPart(docType.ToString() + docId.ToString());
                try
                {
                    // Types other than 'F' and 'K' yield a null message, so the document is
                    // logged and skipped.
                    var message = GetAddDocumentMessage(docId, docType);
                    if (message == null)
                    {
                        throw new Exception("Cannot read document");
                    }
                    var mapping = _mappingRepository.GetOptiSyncMappingData(GetDocumentMPInterface(docType), docId);
                    if (mapping != null)
                        message.DocelowyId = mapping.OptiSyncId;
                    requestsMessages.Add(new RequestData<AddDocumentMessage>(guid.ToString(), message, mapping, docId));
                }
                catch (Exception ex)
                {
                    _errorLogger.LogError(nameof(PrepareRaportRequestMessages), "Document:" + docType + docId, ex);
                }
                // Stopped after the catch, so a failed document still has its time recorded.
                innerTimer.Stop();
            }
            return requestsMessages;
        }

        /// <summary>
        /// Reads the sell documents for the date first, then passes them together with the date to
        /// the report builder, which turns them into one request per regular report.
        /// </summary>
        public void AddRegularRaport(DateTime date)
        {
            var timeLog = new TimeLog(nameof(AddDocument));
            try
            {
                var initTimer = timeLog.AddPart("Initializate");
                var credentials = _settingsRepository.GetCredentials();
                var settings = _settingsRepository.GetSettings();
                var consts = _settingsRepository.GetMethodConstSettings();
                _regularRaportRepository.MethodConstSettings = consts.Where(x=>x.MPInterface == MPInterface.RegularRaport).FirstOrDefault();
                OptiSyncCommunication communication = new OptiSyncCommunication(credentials, settings, _errorLogger, new OptiSyncMessageLogger());
                initTimer.Stop();

                var prepareMessageTimer = timeLog.AddPart("PrepareMessage");
                var documents = _regularRaportRepository.GetSellDocumentsFromDate(date);
                // The root timeLog is passed here rather than prepareMessageTimer, so the date
                // part sits beside PrepareMessage instead of under it.
                var requests = PrepareRegularRaportRequestMessages(date, documents, timeLog);
                prepareMessageTimer.Stop();

                var communicationTimer = timeLog.AddPart("SendAllRequests");
                SendRequests(requests, communication, communicationTimer);
                communicationTimer.Stop();
            }
            catch (Exception ex)
            {
                _errorLogger.LogError(nameof(AddDocument), "OptiSyncService - Przygotowanie i wysyłka wiadomości dokumentów", ex);
            }

            timeLog.Stop();
            _settingsRepository.SaveTimeLog(timeLog, Method.AddDocument);
        }

        /// <summary>
        /// Gives the regular report repository its RegularRaport constants and returns the (id,
        /// type letter) pairs it lists for the date. On any error the error is logged and null is
        /// returned, so callers must handle null as well as an empty sequence.
        /// </summary>
        public IEnumerable<Tuple<int,char>> GetDocumentsToSendFromRegularRaportDate(DateTime date)
        {
            var timeLog = new TimeLog(nameof(AddDocument));
            try
            {
                var consts = _settingsRepository.GetMethodConstSettings();
                _regularRaportRepository.MethodConstSettings = consts.Where(x => x.MPInterface == MPInterface.RegularRaport).FirstOrDefault();
                return _regularRaportRepository.GetDocumentsIds(date);
            }
            catch (Exception ex)
            {
                _errorLogger.LogError(nameof(AddDocument), "OptiSyncService - Przygotowanie i wysyłka wiadomości dokumentów", ex);
            }

            return null;
        }

        /// <summary>
        /// Builds one request per regular report for the date, keyed by the report's ZrodlowyId,
        /// which must have a value or .Value throws. The try wraps the whole loop, so a failure
        /// keeps the requests already built and skips every later report.
        /// </summary>
        private List<RequestData<AddDocumentMessage>> PrepareRegularRaportRequestMessages(DateTime date, IEnumerable<RegularRaportSellDocument> documents, ITimeLogger timeLogger)
        {
            var requestsMessages = new List<RequestData<AddDocumentMessage>>();
            var guid = Guid.NewGuid();
            var innerTimer = timeLogger.AddPart($"{date}");
            try
            {
                // ToList reads all reports before the per-report mapping lookups start.
                foreach (var raport in _regularRaportRepository.GetRegularRaportsFromDate(date, documents).ToList())
                {
                    var mapping = _mappingRepository.GetOptiSyncMappingData(MPInterface.RegularRaport, raport.ZrodlowyId.Value);
                    if (mapping != null)
                        raport.DocelowyId = mapping.OptiSyncId;
                    requestsMessages.Add(new RequestData<AddDocumentMessage>(guid.ToString(), raport, mapping, raport.ZrodlowyId.Value));
                }
            }
            catch (Exception ex)
            {
                _errorLogger.LogError(nameof(PrepareRegularRaportRequestMessages), "Raport:" + date, ex);
            }
            innerTimer.Stop();

            return requestsMessages;
        }

        /// <summary>
        /// Picks the message repository by type letter; both repositories receive their constants
        /// from SetUpDocumentRepositories in AddDocument before this runs.
        /// </summary>
        private AddDocumentMessage GetAddDocumentMessage(int documentId, char documentType)
        {
            switch (documentType)
            {
                case 'F':
                    return _invoiceDocumentRepository.GetDocumentMessage(documentId);
                case 'K':
                    return _invoiceCorrectionDocumentRepository.GetDocumentMessage(documentId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a type letter to the interface under which its mapping is stored. It also accepts
        /// 'G' and 'T', which have no message builder, so such documents pass SendOnlyNewDocument's
        /// filter and are then skipped during preparation. Unknown letters throw instead of
        /// returning a default.
        /// </summary>
        private MPInterface GetDocumentMPInterface(char documentType)
        {
            switch (documentType)
            {
                case 'F':
                    return MPInterface.AddDocument;
                case 'K':
                    return MPInterface.AddDocumentCorrection;
                case 'G':
                    return MPInterface.CashRaport;
                case 'T':
                    return MPInterface.RegularRaportDocument;
                default:
                    throw new Exception("Typ dokumentu nie jest obsłużony przez żaden interfejs dla OptiSync");

            }
        }

        /// <summary>
        /// FirstOrDefault leaves a repository's constants null when no entry matches its interface.
        /// </summary>
        private void SetUpDocumentRepositories(List<MethodConstSettings> consts)
        {
            _invoiceDocumentRepository.MethodConstSettings = consts.Where(x => x.MPInterface == MPInterface.AddDocument).FirstOrDefault();
            _invoiceCorrectionDocumentRepository.MethodConstSettings = consts.Where(x => x.MPInterface == MPInterface.AddDocumentCorrection).FirstOrDefault();
        }

        /// <summary>
        /// Turns a logged incoming message back into an entity: the log's method name picks the DTO
        /// type, and OutputData is parsed as JSON into it. Any other method throws.
        /// </summary>
        private IOptiSyncEnity GetOptiSyncEnity(Import.Log.Log log)
        {
            var method = MethodName.GetMethod(log.Method);

            switch (method)
            {
                case Method.AddContrahent:
                    return global::OptiSync.Helpers.JsonHandler.ToObject<global::OptiSync.Dto.AddContrahent.AddContrahentMessage>(log.OutputData);
                case Method.AddDocument:
                    return global::OptiSync.Helpers.JsonHandler.ToObject<global::OptiSync.Dto.AddDocument.AddDocumentMessage>(log.OutputData);
                case Method.AddRaport:
                    return global::OptiSync.Helpers.JsonHandler.ToObject<global::OptiSync.Dto.AddRaport.AddRaportMessage>(log.OutputData);
                default:
                    throw new Exception("Brak obsłużonej metody");

            }
        }

        #region Raporty Kasowe

        /// <summary>
        /// Cash reports go through the same stages as contrahents, using the AddRaport constants
        /// and mapping interface, and the time log is saved under Method.AddRaport.
        /// </summary>
        public void AddCashRaport(IEnumerable<int> raportsId)
        {
            var timeLog = new TimeLog("AddRaport");
            try
            {
                var initTimer = timeLog.AddPart("Initializate");
                var credentials = _settingsRepository.GetCredentials();
                var settings = _settingsRepository.GetSettings();
                var consts = _settingsRepository.GetMethodConstSettings();
                _cashRaportRepository.MethodConstSettings = consts.Where(x => x.MPInterface == MPInterface.AddRaport).FirstOrDefault();
                OptiSyncCommunication communication = new OptiSyncCommunication(credentials, settings, _errorLogger, new OptiSyncMessageLogger());
                initTimer.Stop();

                var prepareMessageTimer = timeLog.AddPart("PrepareMessage");
                var requests = PrepareRaportRequestMessages(raportsId, prepareMessageTimer);
                prepareMessageTimer.Stop();

                var communicationTimer = timeLog.AddPart("OptiSyncCommunication-SendRequest");
                SendRequests(requests, communication, communicationTimer);
                communicationTimer.Stop();
            }
            catch (Exception ex)
            {
                _errorLogger.LogError("AddRaport", "OptiSyncService - Przygotowanie i wysyłka wiadomości raportów", ex);
            }

            timeLog.Stop();
            _settingsRepository.SaveTimeLog(timeLog, Method.AddRaport);
        }

        /// <summary>
        /// One request per report id under a single batch guid. A failure for one id is logged and
        /// that id skipped, and its timing part is stopped either way.
        /// </summary>
        private List<RequestData<AddRaportMessage>> PrepareRaportRequestMessages(IEnumerable<int> raportIds, ITimeLogger timeLogger)
        {
            var requestsMessages = new List<RequestData<AddRaportMessage>>();
            var guid = Guid.NewGuid();

            foreach (var raportId in raportIds)
            {
                var innerTimer = timeLogger.AddPart(raportId.ToString());
                try
                {
                    var message = _cashRaportRepository.GetRaportMessage(raportId);
                    var mapping = _mappingRepository.GetOptiSyncMappingData(MPInterface.AddRaport, raportId);
                    if (mapping != null)
                        message.DocelowyId = mapping.OptiSyncId;
                    requestsMessages.Add(new RequestData<AddRaportMessage>(guid.ToString(), message, mapping, raportId));
                }
                catch (Exception ex)
                {
                    _errorLogger.LogError(nameof(PrepareRaportRequestMessages), "Raport:" + raportId, ex);
                }

                innerTimer.Stop();
            }
            return requestsMessages;
        }
        #endregion

        #region Import Log

        /// <summary>
        /// Gives every mapping an empty MappingData string, whatever the entity; callers run it
        /// before saving or updating.
        /// </summary>
        private void FillMappingData(OptiSyncMapping optiSyncMapping, IOptiSyncEnity optiSyncEnity)
        {
            optiSyncMapping.MappingData = string.Empty;
        }

        /// <summary>
        /// Both ZrodlowyId and DocelowyId must have values, or .Value throws
        /// InvalidOperationException.
        /// </summary>
        private OptiSyncMapping GetOptiSyncMapping(global::OptiSync.Enums.MPInterface mpInterface, IOptiSyncEnity optiSyncEnity)
        {
            return new OptiSyncMapping()
            {
                MPInterface = mpInterface,
                PbrId = optiSyncEnity.ZrodlowyId.Value,
                OptiSyncId = optiSyncEnity.DocelowyId.Value,
            };
        }

        /// <summary>
        /// Stores the incoming log first, then reconciles it with the mapping table. A mapping
        /// whose OptiSyncId is -1, or already equals the received id, is overwritten; no mapping,
        /// or a different id, returns an error message instead. Exceptions are not caught here, so
        /// an unknown method or a missing id reaches the caller after the log is stored.
        /// </summary>
        public ImportLogResponse ImportLog(Import.Log.Log log)
        {
            _incomingLogRepository.AddLog(log);
            var optiSyncEnity = GetOptiSyncEnity(log);
            var existingMapping = _mappingRepository.GetOptiSyncMappingData(optiSyncEnity.GetMPInterface(), optiSyncEnity.ZrodlowyId.Value);
            string error = string.Empty;
            if (existingMapping == null)
            {
                error = "Dana encja nie istnieje w tabeli mapowania";
            }
            else if (existingMapping.OptiSyncId == -1 || existingMapping.OptiSyncId == optiSyncEnity.DocelowyId.Value)
            {
                // For example, a stored mapping with OptiSyncId -1 and an incoming DocelowyId of
                // 900 gets 900 written.
                var newMapping = GetOptiSyncMapping(optiSyncEnity.GetMPInterface(), optiSyncEnity);
                FillMappingData(newMapping, optiSyncEnity);
                // The mapping built from the incoming entity is written.
                _mappingRepository.UpdateOptiSyncMapping(newMapping);
            }
            else
            {
                error = "Dana encja posiada mapowanie do innego Id niż zostało to odebrane";
            }

            // Error is an empty string on success; the response always carries an error object.
            return new ImportLogResponse() { Error = new ImportLogResponse.PostLogError() { Message = error } };
        }
        #endregion

        #region Mapping

        /// <summary>
        /// Only responses passing IsOk change the table. With data, the returned DocelowyId becomes
        /// the OptiSync id; without data, -1 marks the id as not yet known, which ImportLog later
        /// accepts for overwrite. When data.IsNew the row is inserted even with -1. Otherwise it is
        /// updated only when data came back, so this path never replaces a known id with -1. Any
        /// failure is logged with the method name and PbrId and swallowed.
        /// </summary>
        private void SaveMapping<T>(OptiSyncResponse<T> response, RequestData<T> data) where T : class, IOptiSyncEnity
        {
            try
            {
                if (response.IsOk())
                {
                    var mappingData = new OptiSyncMapping();
                    mappingData.MPInterface = data.MPInterface;
                    // PbrId is taken from the response rather than from the request data.
                    mappingData.PbrId = response.PbrId;
                    if (response.Data != null)
                    {
                        mappingData.OptiSyncId = response.Data.DocelowyId.Value;
                        FillMappingData(mappingData, response.Data);
                    }
                    else
                    {
                        mappingData.OptiSyncId = -1;
                    }

                    if (data.IsNew)
                    {
                        _mappingRepository.SaveOptiSyncMapping(mappingData);
                    }
                    else if (response.Data != null)
                    {
                        _mappingRepository.UpdateOptiSyncMapping(mappingData);
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.LogError("SaveRequestMesssages", $"{MethodName.GetMethodName(data.Method)}:{response.PbrId}", ex);
            }
        }
        #endregion
    }
}
