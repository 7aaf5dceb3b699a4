/*
 * Wraps Parse cloud functions as pooled calls that return at once and deliver their results later
 * as typed response messages. Each command class has a static CallAsync that takes a Call from
 * Backbone, fills its Parameters with the keys the cloud function reads, and calls Execute.
 * CreateCallEx also attaches a Request holding the same arguments to the Response. When the Parse
 * task ends, OnResponse sets the Response's error flag and code and lets the subclass's Serialize
 * fill its fields. It then hands the Response to GameSystem.ReserveSyncDispatch and returns the
 * Call to the pool. A device id set once through TagDeviceId is shared by every later call.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Parse;
using Melvezo;

namespace Cloud
{
    /// <summary>
    /// A reusable request to one named cloud function. Instances come from Backbone.Allocate and go
    /// back through Backbone.Deallocate at the end of OnResponse. After a reply has been handled,
    /// the same object may be handed out again with a new Name, Response and Parameters, so code
    /// that needs a result later should keep the Response rather than the Call returned by Execute.
    /// </summary>
    public class Call
    {
        #region form_cloud_call

        /// <summary>
        /// Dispatched with no message ids, right after the failed Response, when a reply carries
        /// the Maintenance service code.
        /// </summary>
        public class ServiceErrorMaintenance : MessageBase
        {}
        /// <summary>
        /// Dispatched with no message ids, right after the failed Response, when a reply carries
        /// the Kicked service code.
        /// </summary>
        public class ServiceErrorKicked : MessageBase
        {}
        /// <summary>
        /// Dispatched for any nonzero service code that matches neither enum member. It carries the
        /// raw value so listeners can tell such codes apart.
        /// </summary>
        public class ServiceErrorUnknown : MessageBase
        {
            /// <summary>
            /// Copied from the reply's ServiceErrorCode key as an int, with no mapping.
            /// </summary>
            public int ServiceErrorCode;
        }

        /// <summary>
        /// Values of the reply's ServiceErrorCode key that OnResponse maps to dedicated messages.
        /// Any other int still casts to this enum, because C# allows undefined enum values, and
        /// then lands in the default branch of the switch.
        /// </summary>
        private enum ServiceErrorCode
        {
            Maintenance = -100,
            Kicked = -110,
        }

        #endregion

        /// <summary>
        /// Both are static, so they are shared by every Call in the process. Until TagDeviceId runs
        /// the flag is false, and Execute adds no DeviceId parameter.
        /// </summary>
        private static bool ms_TagDeviceId;
        private static string ms_DeviceId;

        /// <summary>
        /// Cloud function name handed to ParseCloud.CallFunctionAsync; set by Initialize on each
        /// reuse.
        /// </summary>
        public string Name;
        /// <summary>
        /// The object OnResponse fills and dispatches. Initialize stores whatever instance Backbone
        /// created, which is a new one for each use of the Call.
        /// </summary>
        public Cloud.Response Response;
        /// <summary>
        /// Arguments sent to the cloud function. The dictionary is created once per Call and
        /// cleared by Initialize, so one instance serves every reuse of a pooled Call.
        /// </summary>
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();
        
        /// <summary>
        /// Public so that Backbone.Allocate can create new pool entries when the free list is
        /// empty.
        /// </summary>
        public Call() {}
        
        /// <summary>
        /// Turns on device id tagging for every Execute that follows. Calling it again replaces the
        /// stored id for calls not yet executed; it cannot be turned off again through this class.
        /// </summary>
        public static void TagDeviceId(string dev_id)
        {
            ms_TagDeviceId = true;
            ms_DeviceId = dev_id;
        }

        /// <summary>
        /// Prepares a pooled Call for a new use. Clearing comes first: without it, the previous
        /// function's keys would be sent again, and CallAsync's next Parameters.Add of a repeated
        /// key such as DeviceId would throw, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void Initialize(string name, Cloud.Response res)
        {
            this.Parameters.Clear();
            this.Name = name;
            this.Response = res;
        }

        /// <summary>
        /// Starts the cloud call and returns this same Call before any reply arrives. When tagging
        /// is on and Parameters has no DeviceId value, the stored id is added. ReportCrash,
        /// RegisterUser, LoginEx and PreLogin put their own DeviceId in first, so for those calls
        /// the caller's id is the one sent.
        /// </summary>
        public Call Execute()
        {
            if (ms_TagDeviceId && this.Parameters.GetOrDefault("DeviceId") == null)
            {
                // 고객지원 등에서 서버 로그와 연계하기 위해 항상 device id를 붙인다.
                this.Parameters.Add("DeviceId", ms_DeviceId);
            }
            
            // Name and the Parameters dictionary go to Parse as they are. OnResponse receives the
            // finished task and checks IsFaulted itself to choose between the failure and success
            // paths.
            ParseCloud.CallFunctionAsync<Dictionary<string, object>>(Name, Parameters).ContinueWithCatch(OnResponse);
            return this;
        }

        /// <summary>
        /// Turns the finished Parse task into one dispatched Response, plus a separate service
        /// message when the reply carries a service code, and then returns this Call to Backbone.
        /// There are three paths: a faulted task, a reply with a nonzero ServiceErrorCode, and a
        /// normal reply read through Code and Serialize.
        /// </summary>
        private void OnResponse(Task<Dictionary<string, object>> _task)
        {
            // A transport or Parse failure sets isError here. A service error in a
            // successful reply sets it again further down, so listeners see both kinds as one
            // failed response.
            Response.isError = _task.IsFaulted;

            if (Response.isError)
            {
                // Only the first inner exception is read. A non-Parse exception leaves response at the
                // value it already had on the new Response.
                var pe = _task.Exception.InnerExceptions[0] as ParseException;
                if (pe != null)
                {
                    // The ParseException code enum is cast to int and stored in response. A Parse
                    // failure and a game result therefore share one field, and listeners tell them
                    // apart by isError.
                    Response.response = (int)pe.Code;
                }
            
                // Serialize never runs on this path, so fields added by a subclass keep their
                // default values.
                GameSystem.ReserveSyncDispatch(Response, Response.ResponseMessageId, Response.ResponseFailedMessageId);
            }
            else
            {
                // Wraps the result dictionary once so that the service check and the subclass
                // Serialize read through the same Json accessors.
                var result = new Json(_task.Result);
                // The service check runs before Code is read, so a reply that has both a nonzero
                // service code and a game Code is treated as a service error.
                var service_code = result.GetInt("ServiceErrorCode");

                if (service_code != 0)
                {
                    Response.isError = true;
                    Response.response = -1; // 게임 로직 에러와의 중첩을 막기위해 -1 지정.
                    // The failed Response is dispatched before the service message, so listeners
                    // waiting on this call see its failure first. Serialize is skipped, and
                    // subclass fields stay at their defaults.
                    GameSystem.ReserveSyncDispatch(Response, Response.ResponseMessageId, Response.ResponseFailedMessageId);

                    // Example: a service code of -110 matches Kicked and sends ServiceErrorKicked.
                    // A code of -120 matches neither member, so it sends ServiceErrorUnknown with
                    // ServiceErrorCode set to -120.
                    var code_type = (ServiceErrorCode)service_code;

                    switch (code_type)
                    {
                        case ServiceErrorCode.Maintenance:
                            GameSystem.ReserveSyncDispatch(new ServiceErrorMaintenance(), null, null);
                            break;
                        case ServiceErrorCode.Kicked:
                            GameSystem.ReserveSyncDispatch(new ServiceErrorKicked(), null, null);
                            break;
                        default:
                            GameSystem.ReserveSyncDispatch(new ServiceErrorUnknown() { ServiceErrorCode = service_code }, null, null);
                            break;
                    }
                }
                else
                {
                    // response is set before Serialize because every Serialize override branches on
                    // it. For example, RegisterUser reads a ParseUser for 0 or more and an access
                    // token for -1, and LoginEx reads deprecation data for -3.
                    Response.response = result.GetInt("Code");
                    
                    // An exception thrown inside Serialize is logged with the response type's full
                    // name and then swallowed. isError stays false, so listeners receive a success
                    // Response whose fields are filled only up to the read that failed.
                    try
                    { 
                        Response.Serialize(result);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(Response.GetType().FullName + ".Serialize(): FAIL: " + e.Message);
                    }

                    // Dispatched after Serialize so that listeners see the filled fields.
                    GameSystem.ReserveSyncDispatch(Response, Response.ResponseMessageId, Response.ResponseFailedMessageId);
                }
            }

            // Reached on every path that returns normally. After this line, Allocate may
            // reinitialize the Call for another function, so nothing holding it should read its
            // Name, Parameters or Response afterward.
            Backbone.Deallocate(this);
        }
    }

    #region IsOnline

    /// <summary>
    /// Calls IsOnline with no arguments of its own. Only the tagged DeviceId goes out, and only
    /// when tagging is on. The outcome is carried by isError and response alone.
    /// </summary>
    public class IsOnline
    {
        public IsOnline() {}

        /// <summary>
        /// Uses CreateCall, so no Request object is attached to the Response.
        /// </summary>
        public static Call CallAsync()
        {
            var _call = Backbone.CreateCall<Response>("IsOnline");
            return _call.Execute();
        }

        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region ReportCrash

    /// <summary>
    /// Sends a crash report. Each argument is stored both in the Request, which travels on the
    /// Response, and in Parameters under a key of the same name.
    /// </summary>
    public class ReportCrash
    {
        public ReportCrash() {}

        #region JSON_REQUEST

        public static Call CallAsync(string _deviceid, string _version, string _type, string _content, bool _debug)
        {
            var _request = new Request();
            _request.DeviceId = _deviceid;
            _request.Version = _version;
            _request.Type = _type;
            _request.Content = _content;
            _request.Debug = _debug;

            // The Request is attached to the Response before any parameter is added, so listeners
            // can read what was reported through Response.Request.
            var _call = Backbone.CreateCallEx<Request, Response>("ReportCrash", _request);
            // Because DeviceId is set here, Execute leaves it alone even when tagging is on. The
            // reported id can therefore differ from the tagged one.
            _call.Parameters.Add("DeviceId", _deviceid);
            _call.Parameters.Add("Version", _version);
            _call.Parameters.Add("Type", _type);
            _call.Parameters.Add("Content", _content);
            _call.Parameters.Add("Debug", _debug);
            return _call.Execute();
        }

        public class Request
        {
            public string DeviceId;
            public string Version;
            public string Type;
            public string Content;
            public bool Debug;
        }

        #endregion
        #region JSON_RESPONSE

        /// <summary>
        /// Adds no fields and does not override Serialize; listeners read isError, response and
        /// Request.
        /// </summary>
        public class Response : Response<Request>
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region RegisterUser

    /// <summary>
    /// Sends device id, password, EULA acceptance time, version, device and Calsaria credentials to
    /// RegisterUser. Code then decides whether the reply's Result holds a user or an access token.
    /// </summary>
    public class RegisterUser
    {
        public RegisterUser() { }

        #region JSON_REQUEST

        public static Call CallAsync(string device_id, 
                                     string password, 
                                     DateTime eula_time, 
                                     string version,
                                     string device,
                                     string calsaria_id,
                                     string calsaria_access_token,
                                     string calsaria_device_id)
        {
            var _request = new Request();
            _request.DeviceId = device_id;
            _request.Password = password;
            _request.EulaTime = eula_time;
            _request.Version = version;
            _request.Device = device;
            _request.CalsariaId = calsaria_id;
            _request.CalsariaDeviceId = calsaria_device_id;
            _request.CalsariaAccessToken = calsaria_access_token;

            var _call = Backbone.CreateCallEx<Request, Response>("RegisterUser", _request);
            _call.Parameters.Add("DeviceId", device_id);
            _call.Parameters.Add("Password", password);
            // The DateTime is placed in Parameters unconverted; ParseCloud handles its encoding.
            _call.Parameters.Add("EulaTime", eula_time);
            _call.Parameters.Add("Version", version);
            _call.Parameters.Add("Device", device);
            // Referer is read from NativeCall at the moment CallAsync runs. It is sent, but not
            // kept in the Request, so listeners cannot see it through Response.Request.
            _call.Parameters.Add("Referer", NativeCall.GetReferrer());
            _call.Parameters.Add("CalsariaId", calsaria_id);
            _call.Parameters.Add("CalsariaAccessToken", calsaria_access_token);
            // Execute may add a tagged DeviceId; here the caller's device_id is already present,
            // so it is the one sent.
            _call.Parameters.Add("CalsariaDeviceId", calsaria_device_id);
            return _call.Execute();
        }

        public class Request
        {
            public string DeviceId;
            public string Password;
            public DateTime EulaTime;
            public string Version;
            public string Device;
            public string CalsariaId;
            public string CalsariaAccessToken;
            public string CalsariaDeviceId;
        }

        #endregion
        #region JSON_RESPONSE

        /// <summary>
        /// User and AccessToken are both read from the same Result key. Which one is set depends on
        /// the Code stored in response before Serialize.
        /// </summary>
        public class Response : Response<RegisterUser.Request>
        {
            public ParseUser User;
            public string AccessToken;

            /// <summary>
            /// A code of 0 or more reads Result as a ParseUser, and -1 reads it as a string token.
            /// Any other negative code leaves both null. Example: Code 2 sets only User, Code -1
            /// sets only AccessToken, and Code -2 sets neither.
            /// </summary>
            public override void Serialize(Json json)
            {
                if (response >= 0)
                {
                    User = json.GetParseUser("Result");
                }
                if (response == -1)
                {
                    AccessToken = json.GetString("Result");
                }
            }
        }

        #endregion
    }

    #endregion
    #region LoginEx

    /// <summary>
    /// Sends version, heart count, time offset, device id, language and device to LoginEx. The
    /// reply carries either the full login state or deprecation data.
    /// </summary>
    public class LoginEx
    {
        public LoginEx() { }

        #region JSON_REQUEST

        public static Call CallAsync(string version_req,
                                     int heart,
                                     int gmtd,
                                     string device_id,
                                     string language,
                                     string device)
        {
            var _request = new Request();
            _request.Version = version_req;
            _request.Heart = heart;
            _request.GMTModifier = gmtd;
            _request.DeviceId = device_id;
            _request.Language = language;
            _request.Device = device;

            var _call = Backbone.CreateCallEx<Request, Response>("LoginEx", _request);
            _call.Parameters.Add("Version", version_req);
            _call.Parameters.Add("Heart", heart);
            // The gmtd argument is sent unchanged under the GMTModifier key.
            _call.Parameters.Add("GMTModifier", gmtd);
            _call.Parameters.Add("DeviceId", device_id);
            _call.Parameters.Add("Language", language);
            _call.Parameters.Add("Device", device);
            return _call.Execute();
        }

        public class Request
        {
            public string Version;
            public int Heart;
            public int GMTModifier;
            public string DeviceId;
            public string Language;
            public string Device;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<LoginEx.Request>
        {
            public DateTime Time;
            /// <summary>
            /// Filled from the reply's DeprecatedVersion key, not from a key named ResponseVersion.
            /// </summary>
            public string ResponseVersion;
            /// <summary>
            /// Filled from the AccPlayDay key.
            /// </summary>
            public int AccPlayDayRoundDown;
            public int DailyCombo;
            public bool DailyLogin;
            public int Attendance;
            public List<Json> AttendanceTable;
            public int Cash;
            public int AccMileage;
            public int Mileage;
            public Dictionary<string, object> ItemMap;
            public int Gold;
            public WaterToss.DayEffectType DayEffect;
            public Dictionary<string, object> HeartSentTime;
            public List<Parse.ParseObject> ItemInfoes;
            public List<Parse.ParseObject> EventInfoes;
            public DateTime NowTime;
            public string ServerName;
            public bool DeviceChanged;

            /// <summary>
            /// These two fields are set only when Code is -3; otherwise they keep their defaults.
            /// </summary>
            public DateTime DeprecatedTime;
            public string DeprecatedMessage;

            /// <summary>
            /// Only codes 0 and -3 read anything. Any other code, positive ones included, leaves
            /// every field at its default. This differs from most responses in this file, which
            /// read their fields on any code of 0 or more. Example: Code 1 sets isError false but
            /// fills nothing.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response == 0)
                {
                    // On code 0 the Result key holds a time, while on code -3 the same key holds
                    // the deprecation time.
                    Time = data.GetDateTime("Result");
                    ResponseVersion = data.GetString("DeprecatedVersion");
                    AccPlayDayRoundDown = data.GetInt("AccPlayDay");
                    DailyCombo = data.GetInt("DailyCombo");
                    DailyLogin = data.GetBool("DailyLogin");
                    Attendance = data.GetInt("Attendance");
                    AttendanceTable = data.GetJsonList("AttendanceTable");
                    Cash = data.GetInt("Cash");
                    AccMileage = data.GetInt("AccMileage");
                    Mileage = data.GetInt("Mileage");
                    // Items is kept as a raw dictionary from the reply's Items key, with no
                    // conversion.
                    ItemMap = data.GetDictionary("Items");
                    Gold = data.GetInt("Gold");
                    // The int is cast straight into the enum and then capped from above. A server
                    // value of 7 becomes None, while 3 is kept. Values below zero are not checked
                    // and stay as cast.
                    DayEffect = (WaterToss.DayEffectType)data.GetInt("DayEffect");
                    if ((int)DayEffect > 4)
                    {
                        DayEffect = WaterToss.DayEffectType.None;
                    }
                    HeartSentTime = data.GetDictionary("HeartSentTime");
                    // ItemInfoes and EventInfoes are read as lists of ParseObject through GetList,
                    // unlike ItemMap.
                    ItemInfoes = data.GetList<Parse.ParseObject>("ItemInfoes");
                    EventInfoes = data.GetList<Parse.ParseObject>("EventInfoes");
                    NowTime = data.GetDateTime("NowTime");
                    ServerName = data.GetString("ServerName");
                    DeviceChanged = data.GetBool("DeviceChanged");
                }
                else if (response == -3)
                {
                    DeprecatedTime = data.GetDateTime("Result");
                    DeprecatedMessage = data.GetString("Message");
                }
            }
        }

        #endregion
    }

    #endregion
    #region PreLogin

    /// <summary>
    /// Sends device id, password and Calsaria id to PreLogin. The access token comes back in
    /// Result.
    /// </summary>
    public class PreLogin
    {
        public PreLogin() { }

        #region JSON_REQUEST

        public static Call CallAsync(string device_id,
                                     string password,
                                     string calsaria_id)
        {
            var _request = new Request();
            _request.DeviceId = device_id;
            _request.Password = password;
            _request.CalsariaId = calsaria_id;

            var _call = Backbone.CreateCallEx<Request, Response>("PreLogin", _request);
            _call.Parameters.Add("DeviceId", device_id);
            _call.Parameters.Add("Password", password);
            _call.Parameters.Add("CalsariaId", calsaria_id);
            return _call.Execute();
        }

        public class Request
        {
            public string DeviceId;
            public string Password;
            public string CalsariaId;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<PreLogin.Request>
        {
            public string AccessToken;

            /// <summary>
            /// Only code 0 reads the token; any other code, positive included, leaves AccessToken
            /// null.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response == 0)
                {
                    AccessToken = data.GetString("Result");
                }
            }

        }

        #endregion
    }

    #endregion
    #region ChangeNickname

    /// <summary>
    /// Sends the requested nickname and a SkipCheck flag to ChangeNickname.
    /// </summary>
    public class ChangeNickname
    {
        public ChangeNickname() { }

        #region JSON_REQUEST

        public static Call CallAsync(string nickname, bool skip_check)
        {
            var _request = new Request();
            _request.Nickname = nickname;
            _request.SkipCheck = skip_check;

            var _call = Backbone.CreateCallEx<Request, Response>("ChangeNickname", _request);
            _call.Parameters.Add("Nickname", nickname);
            _call.Parameters.Add("SkipCheck", skip_check);
            return _call.Execute();
        }

        public class Request
        {
            public string Nickname;
            public bool SkipCheck;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<ChangeNickname.Request>
        {
            public string RealName;

            /// <summary>
            /// RealName is read from the reply's Name key on any code of 0 or more. It is not
            /// copied from the request.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    RealName = data.GetString("Name");
                }
            }
        }

        #endregion
    }

    #endregion
    #region UploadAchievement

	/// <summary>
	/// Uploads achievement flags, collection counts, costume choices and a shark count to
	/// UploadAchievement.
	/// </summary>
	public class UploadAchievement
	{
		public UploadAchievement() {}

        #region JSON_REQUEST

		public static Call CallAsync(Dictionary<string, bool> achievement,
									 Dictionary<string, int> collection,
                                     Dictionary<string, string> costume,
                                     int shark_count)
		{
			var _request = new Request();
            _request.Achievement = achievement;
            _request.Collection = collection;
            _request.Costume = costume;
            _request.SharkCount = shark_count;

			var _call = Backbone.CreateCallEx<Request, Response>("UploadAchievement", _request);
			_call.Parameters.Add("Achievement", achievement);
            _call.Parameters.Add("Collection", collection);
            _call.Parameters.Add("Costume", costume);
            // SharkCount is not sent at the top level. It travels inside a nested Misc dictionary,
            // while the Request keeps it as a flat field.
            var op = new Dictionary<string, object>();
            op.Add("SharkCount", shark_count);
            _call.Parameters.Add("Misc", op);
			return _call.Execute();
		}

		public class Request
		{
			public Dictionary<string, bool> Achievement;
            public Dictionary<string, int> Collection;
            public Dictionary<string, string> Costume;
            public int SharkCount;
		}

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<UploadAchievement.Request>
        {
            public int Mileage;
            public Dictionary<string, object> RewardItems;

            /// <summary>
            /// On code 0 or more, reads Mileage as an int and RewardItems as a raw dictionary
            /// through the generic Get.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    Mileage = data.GetInt("Mileage");
                    RewardItems = data.Get<Dictionary<string, object>>("RewardItems");
                }
            }
        }

        #endregion
    }

    #endregion
    #region DropOutAccount

    /// <summary>
    /// Calls DropOutAccount with no arguments. When tagging is on, the tagged DeviceId is the only
    /// parameter sent.
    /// </summary>
    public class DropOutAccount
    {
        public DropOutAccount() {}

        public static Call CallAsync()
        {
            var _call = Backbone.CreateCall<Response>("DropOutAccount");
            return _call.Execute();
        }

        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region RequestAccountTransfer

    /// <summary>
    /// Sends a password to RequestAccountTransfer and, for a code of 0 or more, reads back a
    /// TransferCode string.
    /// </summary>
    public class RequestAccountTransfer
    {
        public RequestAccountTransfer() {}

        #region JSON_REQUEST

        public static Call CallAsync(string password)
        {
            var _request = new Request();
            _request.Password = password;

            var _call = Backbone.CreateCallEx<Request, Response>("RequestAccountTransfer", _request);
            _call.Parameters.Add("Password", password);
            return _call.Execute();
        }

        public class Request
        {
            public string Password;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<RequestAccountTransfer.Request>
        {
            public string TransferCode;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    TransferCode = data.GetString("TransferCode");
                }
            }
        }

        #endregion
    }

    #endregion
    #region ReceiveAccountTransfer

    /// <summary>
    /// Sends a transfer code and password under the TransferCode and Password keys. The Response
    /// adds no fields, so the outcome shows only in isError and response.
    /// </summary>
    public class ReceiveAccountTransfer
    {
        public ReceiveAccountTransfer() { }

        #region JSON_REQUEST

        public static Call CallAsync(string transfer_code, string password)
        {
            var _request = new Request();
            _request.TransferCode = transfer_code;
            _request.Password = password;

            var _call = Backbone.CreateCall<Response>("ReceiveAccountTransfer");
            _call.Parameters.Add("TransferCode", transfer_code);
            _call.Parameters.Add("Password", password);
            return _call.Execute();
        }

        public class Request
        {
            public string TransferCode;
            public string Password;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region RegisterNpsn

    /// <summary>
    /// Sends a single Npsn value; the Response adds no fields beyond Cloud.Response.
    /// </summary>
    public class RegisterNpsn
    {
        public RegisterNpsn() { }

        #region JSON_REQUEST

        public static Call CallAsync(string npsn)
        {
            var _request = new Request();
            _request.Npsn = npsn;

            var _call = Backbone.CreateCall<Response>("RegisterNpsn");
            _call.Parameters.Add("Npsn", npsn);
            return _call.Execute();
        }

        public class Request
        {
            public string Npsn;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region RegisterCalsariaId

    /// <summary>
    /// Sends the Calsaria id, access token and device id under keys of the same names.
    /// </summary>
    public class RegisterCalsariaId
    {
        public RegisterCalsariaId() { }

        #region JSON_REQUEST

        public static Call CallAsync(string calsaria_id, string calsaria_access_token, string calsaria_device_id)
        {
            var _request = new Request();
            _request.CalsariaId = calsaria_id;
            _request.CalsariaAccessToken = calsaria_access_token;
            _request.CalsariaDeviceId = calsaria_device_id;

            var _call = Backbone.CreateCall<Response>("RegisterCalsariaId");
            _call.Parameters.Add("CalsariaId", calsaria_id);
            _call.Parameters.Add("CalsariaAccessToken", calsaria_access_token);
            _call.Parameters.Add("CalsariaDeviceId", calsaria_device_id);
            return _call.Execute();
        }
        public class Request
        {
            public string CalsariaId;
            public string CalsariaAccessToken;
            public string CalsariaDeviceId;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region BindCalsariaGuestToSns

    /// <summary>
    /// Sends Calsaria guest and SNS data. The short argument names map to prefixed keys: guest_id
    /// goes out as CalsariaGuestId, sns_id as CalsariaSnsId, access_token as CalsariaAccessToken,
    /// device_id as CalsariaDeviceId and sns_type as CalsariaSnsType.
    /// </summary>
    public class BindCalsariaGuestToSns
    {
        public BindCalsariaGuestToSns() { }

        #region JSON_REQUEST

        public static Call CallAsync(string guest_id,
                                     string sns_id,
                                     string access_token,
                                     string device_id,
                                     string sns_type)
        {
            var _request = new Request();
            _request.CalsariaGuestId = guest_id;
            _request.CalsariaSnsId = sns_id;
            _request.CalsariaAccessToken = access_token;
            _request.CalsariaDeviceId = device_id;
            _request.CalsariaSnsType = sns_type;

            var _call = Backbone.CreateCallEx<Request, Response>("BindCalsariaGuestToSns", _request);
            _call.Parameters.Add("CalsariaGuestId", guest_id);
            _call.Parameters.Add("CalsariaSnsId", sns_id);
            _call.Parameters.Add("CalsariaAccessToken", access_token);
            _call.Parameters.Add("CalsariaDeviceId", device_id);
            _call.Parameters.Add("CalsariaSnsType", sns_type);
            return _call.Execute();
        }

        public class Request
        {
            public string CalsariaGuestId;
            public string CalsariaSnsId;
            public string CalsariaAccessToken;
            public string CalsariaDeviceId;
            public string CalsariaSnsType;
        }

        #endregion
        #region JSON_RESPONSE

        /// <summary>
        /// Adds no fields; listeners read isError, response and the attached Request.
        /// </summary>
        public class Response : Response<BindCalsariaGuestToSns.Request> {}

        #endregion
    }

    #endregion
    #region RefreshCalsariaPoint

    /// <summary>
    /// Calls RefreshCalsariaPoint with no arguments and, for a code of 0 or more, reads the
    /// CalsariaPoint and Gem counts.
    /// </summary>
    public class RefreshCalsariaPoint
    {
        public RefreshCalsariaPoint() { }
        
        public static Call CallAsync()
        {
            var _call = Backbone.CreateCall<Response>("RefreshCalsariaPoint");
            return _call.Execute();
        }

        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public int CalsariaPoint;
            public int Gem;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    CalsariaPoint = data.GetInt("CalsariaPoint");
                    Gem = data.GetInt("Gem");
                }
            }
        }

        #endregion
    }

    #endregion
    #region InviteWelsaraFriends

    /// <summary>
    /// Sends a list of Welsara friend ids to InviteWelsaraFriends.
    /// </summary>
    public class InviteWelsaraFriends
    {
        public InviteWelsaraFriends() { }

        #region JSON_REQUEST

        public static Call CallAsync(List<string> welsara_friend_ids)
        {
            var _request = new Request();
            _request.WelsaraFriendIds = welsara_friend_ids;

            var _call = Backbone.CreateCallEx<Request, Response>("InviteWelsaraFriends", _request);
            // The same List instance is stored both in the Request and in Parameters, so later
            // changes to the caller's list are visible through Response.Request.
            _call.Parameters.Add("WelsaraFriendIds", welsara_friend_ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> WelsaraFriendIds;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<InviteWelsaraFriends.Request>
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
	#region RecordStageClears

	/// <summary>
	/// Uploads a batch of stage results. Each StageRecord is converted into a plain dictionary,
	/// since Parameters carries dictionaries and lists rather than the StageRecord type.
	/// </summary>
	public class RecordStageClears
	{
		public RecordStageClears() { }

		#region JSON_REQUEST

		public static Call CallAsync(List<StageRecord> stage_records)
		{
			var _request = new Request();
            _request.StageRecords = stage_records;

			var _call = Backbone.CreateCallEx<Request, Response>("RecordStageClears", _request);

            // Each record becomes a dictionary under the function's key names, with several fields
            // renamed. For example, EarnedGold goes out as Gold, lastPlayTime as Timestamp and
            // replayCount as TryUntilClear. An empty input list sends an empty Records list.
            var records = new List<Dictionary<string, object>>();
            for (var i = 0; i < stage_records.Count; ++i)
            {
                var record = stage_records[i];
                var data = new Dictionary<string, object>();
                data.Add("Stage", record.stage);
                data.Add("Time", record.time);
                data.Add("Star", record.star);
                data.Add("Gold", record.EarnedGold);
                data.Add("Mileage", record.EarnedMileage);
                data.Add("Timestamp", record.lastPlayTime);
                data.Add("TryUntilClear", record.replayCount);
                data.Add("UsedItems", record.usedItems);
                records.Add(data);
            }
			// The converted list goes out under Records, while the Request keeps the original
			// StageRecord list.
			_call.Parameters.Add("Records", records);
			return _call.Execute();
		}

		public class Request
		{
            public List<StageRecord> StageRecords;
		}

		#endregion
		#region JSON_RESPONSE

		public class Response : Response<RecordStageClears.Request>
		{
			public int Gold;
			public int Mileage;
            public Json Items;
			public int AcceptCount;

			/// <summary>
			/// On a code of 0 or more, reads Gold, Mileage, the Items object and AcceptCount from
			/// keys of the same names.
			/// </summary>
			public override void Serialize(Json data)
			{
				if (response >= 0)
				{
					Gold = data.GetInt("Gold");
					Mileage = data.GetInt("Mileage");
                    Items = data.GetJson("Items");
					AcceptCount = data.GetInt("AcceptCount");
				}
			}
		}

		#endregion
	}

	#endregion
	#region QueryStageClear

	/// <summary>
	/// Calls QueryStageClear with no arguments and, for a code of 0 or more, reads the StageClears
	/// list of ParseObjects.
	/// </summary>
	public class QueryStageClear
	{
		public QueryStageClear() { }

		public static Call CallAsync()
		{
			var _call = Backbone.CreateCall<Response>("QueryStageClear");
			return _call.Execute();
		}

        #region JSON_RESPONSE

		public class Response : Cloud.Response
		{
			public List<ParseObject> StageClears;

			public override void Serialize(Json data)
			{
				if (response >= 0)
				{
                    StageClears = data.GetList<Parse.ParseObject>("StageClears");
				}
			}
		}

		#endregion
	}

	#endregion
	#region QueryFriendsStageClear

	/// <summary>
	/// Queries friends' clears of one stage. The Request fields StageToQuery and IdsToQuery go out
	/// under the shorter keys Stage and Ids.
	/// </summary>
	public class QueryFriendsStageClear
	{
		public QueryFriendsStageClear() { }

		#region JSON_REQUEST

		public static Call CallAsync(int required_stage, List<string> ids)
		{
			var _request = new Request();
            _request.StageToQuery = required_stage;
            _request.IdsToQuery = ids;

			var _call = Backbone.CreateCallEx<Request, Response>("QueryFriendsStageClear", _request);
			_call.Parameters.Add("Stage", required_stage);
            _call.Parameters.Add("Ids", ids);
			return _call.Execute();
		}

		public class Request
		{
            public int StageToQuery;
            public List<string> IdsToQuery;
		}

        #endregion
        #region JSON_RESPONSE

		public class Response : Response<QueryFriendsStageClear.Request>
		{
			public List<ParseObject> StageClears;

			public override void Serialize(Json data)
			{
				if (response >= 0)
				{
                    StageClears = data.GetList<Parse.ParseObject>("StageClears");
				}
			}
		}

		#endregion
	}

	#endregion
    #region AddFriend

    /// <summary>
    /// Sends one pin under the Pin key to AddFriend.
    /// </summary>
    public class AddFriend
    {
        public AddFriend() { }

        #region JSON_REQUEST

        public static Call CallAsync(string pin)
        {
            var _request = new Request();
            _request.PinToAdd = pin;

            var _call = Backbone.CreateCallEx<Request, Response>("AddFriend", _request);
            _call.Parameters.Add("Pin", pin);
            return _call.Execute();
        }

        public class Request
        {
            public string PinToAdd;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<AddFriend.Request>
        {
            public List<object> FriendList;
            public ParseObject Friend;

            /// <summary>
            /// On a code of 0 or more, the friend list is read from the Result key and the added
            /// friend from the Friend key as a ParseObject.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    FriendList = data.Get<List<object>>("Result");
                    Friend = data.GetParseObject("Friend");
                }
            }

        }

        #endregion
    }

    #endregion
    #region AddFriends

    /// <summary>
    /// Sends a list of ids under the Ids key; for a code of 0 or more, the reply's Friends key
    /// becomes FriendList.
    /// </summary>
    public class AddFriends
    {
        public AddFriends() { }

        #region JSON_REQUEST

        public static Call CallAsync(List<string> ids)
        {
            var _request = new Request();
            _request.IdsToAdd = ids;

            var _call = Backbone.CreateCallEx<Request, Response>("AddFriends", _request);
            _call.Parameters.Add("Ids", ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> IdsToAdd;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<AddFriends.Request>
        {
            public List<object> FriendList;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    FriendList = data.Get<List<object>>("Friends");
                }
            }

        }

        #endregion
    }

    #endregion
    #region RemoveFriends

    /// <summary>
    /// Sends ids to remove under the Ids key to RemoveFriends.
    /// </summary>
    public class RemoveFriends
    {
        public RemoveFriends() {}

        #region JSON_REQUEST

        public static Call CallAsync(List<string> ids)
        {
            var _request = new Request();
            _request.IdsToRemove = ids;

            var _call = Backbone.CreateCallEx<Request, Response>("RemoveFriends", _request);
            _call.Parameters.Add("Ids", ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> IdsToRemove;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<RemoveFriends.Request>
        {
            public List<object> FriendList;
            public List<object> RemovedFriendList;
            public List<object> InvalidRequest;

            /// <summary>
            /// On a code of 0 or more, reads three separate lists: the friend ids from FriendIds,
            /// the removed ones from RemovedIds and the rejected ones from InvalidIds.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    FriendList = data.Get<List<object>>("FriendIds");
                    RemovedFriendList = data.Get<List<object>>("RemovedIds");
                    InvalidRequest = data.Get<List<object>>("InvalidIds");
                }
            }

        }

        #endregion
    }

    #endregion
    #region AddIgnoredFriends

    /// <summary>
    /// Sends ids under the Ids key to AddIgnoredFriends; for a code of 0 or more, the
    /// IgnoredFriends list is read back.
    /// </summary>
    public class AddIgnoredFriends
    {
        public AddIgnoredFriends() {}

        #region JSON_REQUEST

        public static Call CallAsync(List<string> ids)
        {
            var _request = new Request();
            _request.IdsToAdd = ids;

            var _call = Backbone.CreateCallEx<Request, Response>("AddIgnoredFriends", _request);
            _call.Parameters.Add("Ids", ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> IdsToAdd;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<AddIgnoredFriends.Request>
        {
            public List<object> IgnoredFriends;

            public override void Serialize(Json data)
			{
				if (response >= 0)
				{
					IgnoredFriends = data.Get<List<object>>("IgnoredFriends");
				}
			}

		}

		#endregion
	}

	#endregion
    #region RemoveIgnoredFriends

    /// <summary>
    /// Mirrors AddIgnoredFriends with the RemoveIgnoredFriends function and reads the same
    /// IgnoredFriends key.
    /// </summary>
    public class RemoveIgnoredFriends
    {
        public RemoveIgnoredFriends() {}

        #region JSON_REQUEST

        public static Call CallAsync(List<string> ids)
        {
            var _request = new Request();
            _request.IdsToRemove = ids;

            var _call = Backbone.CreateCallEx<Request, Response>("RemoveIgnoredFriends", _request);
            _call.Parameters.Add("Ids", ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> IdsToRemove;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<RemoveIgnoredFriends.Request>
        {
            public List<object> IgnoredFriends;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    IgnoredFriends = data.Get<List<object>>("IgnoredFriends");
                }
            }

        }

        #endregion
    }

    #endregion
    #region Dev_AddManyFriends
    
    /// <summary>
    /// Calls Dev_AddManyFriends with no arguments of its own.
    /// </summary>
    public class Dev_AddManyFriends
    {
        public Dev_AddManyFriends() {}

        public static Call CallAsync()
        {
            var call = Backbone.CreateCall<Response>("Dev_AddManyFriends");
            return call.Execute();
        }

        #region JSON_RESPONSE

        public class Respose : Response
        {
            public List<object> FriendList;

            /// <summary>
            /// On a code of 0 or more, FriendList is read from the Friends key.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    FriendList = data.Get<List<object>>("Friends");
                }
            }
        }

        #endregion
    }

    #endregion
    #region LinkFacebook

	/// <summary>
	/// Sends a Facebook value to LinkFacebook. For a code of 0 or more, the reply's Reward and
	/// TotalMileage are read back.
	/// </summary>
	public class LinkFacebook
	{
		public LinkFacebook() {}

        #region JSON_REQUEST

		public static Call CallAsync(string fb_access_token)
		{
			var _request = new Request();
            _request.FbAccessToken = fb_access_token;

			var _call = Backbone.CreateCallEx<Request, Response>("LinkFacebook", _request);
			// The access token argument is sent under the FacebookId key, the same key that
			// ForceLinkFacebook uses for its fb_id argument.
			_call.Parameters.Add("FacebookId", fb_access_token);
			return _call.Execute();
		}

		public class Request
		{
			public string FbAccessToken;
		}

		#endregion
		#region JSON_RESPONSE

        public class Response : Response<LinkFacebook.Request>
        {
            public int Reward;
            public int TotalMileage;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    Reward = data.GetInt("Reward");
                    TotalMileage = data.GetInt("TotalMileage");
                }
            }
        }

		#endregion
	}

	#endregion
	#region ForceLink

	/// <summary>
	/// Sends fb_id under FacebookId to ForceLinkFacebook; the Response adds no fields.
	/// </summary>
	public class ForceLinkFacebook
	{
		public ForceLinkFacebook() { }

		#region JSON_REQUEST

		public static Call CallAsync(string fb_id)
		{
			var _request = new Request();
            _request.FbId = fb_id;

			var _call = Backbone.CreateCallEx<Request, Response>("ForceLinkFacebook", _request);
			_call.Parameters.Add("FacebookId", fb_id);
			return _call.Execute();
		}

		public class Request
		{
			public string FbId;
		}

		#endregion
		#region JSON_RESPONSE

		public class Response : Cloud.Response<ForceLinkFacebook.Request>
		{
			public Response() { }
		}

		#endregion
	}

    #endregion
    #region LinkTwitter

    /// <summary>
    /// Sends twitter_id under the TwitterId key; the Response adds no fields.
    /// </summary>
    public class LinkTwitter
    {
        public LinkTwitter() { }

        #region JSON_REQUEST

        public static Call CallAsync(string twitter_id)
        {
            var _request = new Request();
            _request.TwitterId = twitter_id;

            var _call = Backbone.CreateCallEx<Request, Response>("LinkTwitter", _request);
            _call.Parameters.Add("TwitterId", twitter_id);
            return _call.Execute();
        }

        public class Request
        {
            public string TwitterId;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<LinkTwitter.Request> {}

        #endregion
    }

    #endregion
    #region ForceLinkTwitter

    /// <summary>
    /// Same shape as LinkTwitter but calls ForceLinkTwitter.
    /// </summary>
    public class ForceLinkTwitter
    {
        public ForceLinkTwitter() { }

        #region JSON_REQUEST

        public static Call CallAsync(string twitter_id)
        {
            var _request = new Request();
            _request.TwitterId = twitter_id;

            var _call = Backbone.CreateCallEx<Request, Response>("ForceLinkTwitter", _request);
            _call.Parameters.Add("TwitterId", twitter_id);
            return _call.Execute();
        }

        public class Request
        {
            public string TwitterId;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Cloud.Response<ForceLinkTwitter.Request>
        {
            public Response() { }
        }

        #endregion
    }

    #endregion

    #region QueryStatusEx

    /// <summary>
    /// Sends the table version, the tip modification time and the friend keys to QueryStatusEx.
    /// </summary>
    public class QueryStatusEx
    {
        public QueryStatusEx() { }

        #region JSON_REQUEST

        public static Call CallAsync(string table_version, DateTime tip_last_modified, IEnumerable<string> friend_keys)
        {
            var _request = new Request();
            _request.TableVersion = table_version;
            _request.TipLastModified = tip_last_modified;
            // friend_keys is enumerated once, here, into a new List, and that list goes into
            // Parameters. A lazy sequence is therefore not evaluated again, and later changes to
            // the source are not sent. A null sequence makes the List constructor throw
            // ArgumentNullException before any Call is taken from the pool.
            _request.FriendKeys = new List<string>(friend_keys);

            var _call = Backbone.CreateCallEx<Request, Response>("QueryStatusEx", _request);
            _call.Parameters.Add("TableVersion", table_version);
            _call.Parameters.Add("TipLastModified", tip_last_modified);
            _call.Parameters.Add("FriendKeys", _request.FriendKeys);
            return _call.Execute();
        }

        public class Request
        {
            public string TableVersion;
            public DateTime TipLastModified;
            public List<string> FriendKeys;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<QueryStatusEx.Request>
        {
            public List<ParseObject> personList;
            public List<ParseObject> emailList;

            /// <summary>
            /// On a code of 0 or more, personList is read from the Persons key and emailList from
            /// the Mails key.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    personList = data.GetList<ParseObject>("Persons");
                    emailList = data.GetList<ParseObject>("Mails");
                }
            }
        }

        #endregion
    }

    #endregion
    #region UseMessages

    /// <summary>
    /// Sends message ids to UseMessages.
    /// </summary>
    public class UseMessages
    {
        public UseMessages() { }

        #region JSON_REQUEST

        public static Call CallAsync(List<string> message_ids)
        {
            var _request = new Request();
            _request.MessageIds = message_ids;

            var _call = Backbone.CreateCallEx<Request, Response>("UseMessages", _request);
            _call.Parameters.Add("MessageIds", message_ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> MessageIds;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<UseMessages.Request>
        {
            public int Cash;
            public int Gold;
            public int Mileage;
            public Json Items;

            /// <summary>
            /// On a code of 0 or more, reads Cash, Gold, Mileage and the Items object. PurchaseCash
            /// and PurchaseItem use the same layout.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    Cash = data.GetInt("Cash");
                    Gold = data.GetInt("Gold");
                    Mileage = data.GetInt("Mileage");
                    Items = data.GetJson("Items");
                }
            }
        }

        #endregion
    }

    #endregion
    #region SendHearts

    /// <summary>
    /// Sends ids under the Ids key to SendHearts.
    /// </summary>
    public class SendHearts
    {
        public SendHearts() { }

        #region JSON_REQUEST

        public static Call CallAsync(List<string> ids)
        {
            var _request = new Request();
            _request.IdsToSend = ids;

            var _call = Backbone.CreateCallEx<Request, Response>("SendHearts", _request);
            _call.Parameters.Add("Ids", ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> IdsToSend;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<SendHearts.Request>
        {
            public List<string> users;
            public List<string> anonymous;
            public List<string> not_exists;
            public DateTime timestamp;

            /// <summary>
            /// On a code of 0 or more, the reply splits ids into the Users, Anonymous and NotExists
            /// string lists, and adds a Timestamp.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    users = data.GetList<string>("Users");
                    anonymous = data.GetList<string>("Anonymous");
                    not_exists = data.GetList<string>("NotExists");
                    timestamp = data.GetDateTime("Timestamp");
                }
            }
        }

        #endregion
    }

    #endregion
    #region RequestPermits

    /// <summary>
    /// Sends ids and a MaxCount to RequestPermits; for a code of 0 or more, the NotSendList of
    /// string ids is read back.
    /// </summary>
    public class RequestPermits
    {
        public RequestPermits() { }

        #region JSON_REQUEST

        public static Call CallAsync(List<string> ids, int max_count)
        {
            var _request = new Request();
            _request.IdsToRequest = ids;
            _request.MaxCount = max_count;

            var _call = Backbone.CreateCallEx<Request, Response>("RequestPermits", _request);
            _call.Parameters.Add("Ids", ids);
            _call.Parameters.Add("MaxCount", max_count);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> IdsToRequest;
            public int MaxCount;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<RequestPermits.Request>
        {
            public List<string> NotSendList;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    NotSendList = data.GetList<string>("NotSendList");
                }
            }
        }

        #endregion
    }

    #endregion
    #region QueryStagePermitted

    public class PermittedInfo
    {
        /// <summary>
        /// The Code of a QueryStagePermitted reply that is not a permit.
        /// </summary>
        public enum PermitError
        {
            InvalidPermittedTime = -1,
        }
    }

    /// <summary>
    /// Calls QueryStagePermitted with no arguments of its own.
    /// </summary>
    public class QueryStagePermitted
    {
        public QueryStagePermitted() { }

        public static Call CallAsync()
        {
            var _call = Backbone.CreateCall<Response>("QueryStagePermitted");
            return _call.Execute();
        }

        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public List<ParseUser> users;
            public DateTime joinTime;
            public DateTime publishTime;
            public List<object> friendIds;
            public int requestInterval;

            /// <summary>
            /// On a code of 0 or more, reads the users, join and publish times, friend ids and
            /// RequestInterval. A negative code such as PermitError.InvalidPermittedTime leaves
            /// every field at its default.
            /// </summary>
            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    users = data.GetList<ParseUser>("Users");
                    joinTime = data.GetDateTime("JoinTime");
                    publishTime = data.GetDateTime("PublishTime");
                    friendIds = data.Get<List<object>>("FriendIds");
                    requestInterval = data.GetInt("RequestInterval");
                }
            }
        }

        #endregion
    }

    #endregion
    #region PurchaseCash

    /// <summary>
    /// Sends product id, receipt, price and EventBy, all as strings, to PurchaseCash.
    /// </summary>
    public class PurchaseCash
    {
        public PurchaseCash() { }

        #region JSON_REQUEST

        public static Call CallAsync(string product_id, string receipt, string price, string event_by)
        {
            var _request = new Request();
            _request.ProductId = product_id;
            _request.Receipt = receipt;
            _request.Price = price;
            _request.EventBy = event_by;

            var _call = Backbone.CreateCallEx<Request, Response>("PurchaseCash", _request);
            _call.Parameters.Add("ProductId", product_id);
            _call.Parameters.Add("Receipt", receipt);
            _call.Parameters.Add("Price", price);
            _call.Parameters.Add("EventBy", event_by);
            return _call.Execute();
        }

        public class Request
        {
            public string ProductId;
            public string Receipt;
            public string Price;
            public string EventBy;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<PurchaseCash.Request>
        {
            public int Cash;
            public int Gold;
            public int Mileage;
            public Json Items;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    Cash = data.GetInt("Cash");
                    Gold = data.GetInt("Gold");
                    Mileage = data.GetInt("Mileage");
                    Items = data.GetJson("Items");
                }
            }
        }

        #endregion
    }

    #endregion
    #region PurchaseItem

    /// <summary>
    /// The Request field itemId is sent under the ItemId key.
    /// </summary>
    public class PurchaseItem
    {
        public PurchaseItem() { }

        #region JSON_REQUEST

        public static Call CallAsync(string item_id)
        {
            var _request = new Request();
            _request.itemId = item_id;

            var _call = Backbone.CreateCallEx<Request, Response>("PurchaseItem", _request);
            _call.Parameters.Add("ItemId", item_id);
            return _call.Execute();
        }

        public class Request
        {
            public string itemId;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<PurchaseItem.Request>
        {
            public int Cash;
            public int Gold;
            public int Mileage;
            public Json Items;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    Cash = data.GetInt("Cash");
                    Gold = data.GetInt("Gold");
                    Mileage = data.GetInt("Mileage");
                    Items = data.GetJson("Items");
                }
            }
        }

        #endregion
    }

    #endregion
    #region QuerySnsUsers

    /// <summary>
    /// Sends three id lists together under FacebookIds, TwitterIds and WelsaraIds. For a code of 0
    /// or more, the Users list of ParseObjects is read back.
    /// </summary>
    public class QuerySnsUsers
    {
        public QuerySnsUsers() { }

        #region JSON_REQUEST

        public static Call CallAsync(List<string> facebook_ids, List<string> twitter_ids, List<string> welsara_ids)
        {
            var _request = new Request();
            _request.FacebookIds = facebook_ids;
            _request.TwitterIds = twitter_ids;
            _request.WelsaraIds = welsara_ids;

            var _call = Backbone.CreateCallEx<Request, Response>("QuerySnsUsers", _request);
            _call.Parameters.Add("FacebookIds", facebook_ids);
            _call.Parameters.Add("TwitterIds", twitter_ids);
            _call.Parameters.Add("WelsaraIds", welsara_ids);
            return _call.Execute();
        }

        public class Request
        {
            public List<string> FacebookIds;
            public List<string> TwitterIds;
            public List<string> WelsaraIds;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<QuerySnsUsers.Request>
        {
            public List<ParseObject> users;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    users = data.GetList<ParseObject>("Users");
                }
            }
        }

        #endregion
    }

    #endregion
    #region IntroduceFriends

    /// <summary>
    /// Calls IntroduceFriends with no arguments; the Response adds no fields.
    /// </summary>
    public class IntroduceFriends
    {
        public IntroduceFriends() { }

        public static Call CallAsync()
        {
            var _call = Backbone.CreateCall<Response>("IntroduceFriends");
            return _call.Execute();
        }

        #region JSON_RESPONSE

        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region UseCoupon

    public class UseCoupon
    {
        public UseCoupon() { }

        #region JSON_RESPONSE

        /// <summary>
        /// Adds no fields beyond Cloud.Response.
        /// </summary>
        public class Response : Cloud.Response
        {
            public Response() { }
        }

        #endregion
    }

    #endregion
    #region ParticipateEvent

    /// <summary>
    /// Sends an event id to ParticipateEvent and, for a code of 0 or more, reads back Amount.
    /// </summary>
    public class ParticipateEvent
    {
        public ParticipateEvent() { }

        #region JSON_REQUEST

        public static Call CallAsync(string event_id)
        {
            var _request = new Request();
            _request.EventId = event_id;

            var _call = Backbone.CreateCallEx<Request, Response>("ParticipateEvent", _request);
            _call.Parameters.Add("EventId", event_id);
            return _call.Execute();
        }

        public class Request
        {
            public string EventId;
        }

        #endregion
        #region JSON_RESPONSE

        public class Response : Response<ParticipateEvent.Request>
        {
            public int amount;

            public override void Serialize(Json data)
            {
                if (response >= 0)
                {
                    amount = data.GetInt("Amount");
                }
            }
        }

        #endregion
    }

    #endregion
    /// <summary>
    /// Pools Call objects so that each cloud call reuses an idle instance instead of allocating a
    /// new one. A Call moves from the free list to the in-flight list in Allocate, and back again
    /// in Deallocate. The pool grows to the largest number of calls in flight at one time and never
    /// shrinks.
    /// </summary>
    class Backbone
    {
        /// <summary>
        /// Idle Calls. Allocate takes from the end, so the most recently returned Call is reused
        /// first.
        /// </summary>
        private static List<Call> ms_AllocatedCall = new List<Call>();
        /// <summary>
        /// Calls handed out by Allocate and not yet returned through Deallocate.
        /// </summary>
        private static List<Call> ms_AllocatedCallOnFlight = new List<Call>();
        /// <summary>
        /// Both lists are changed only while holding this lock, so Allocate and Deallocate can run
        /// on different threads.
        /// </summary>
        private static object ms_AllocationLock = new object();
        
        /// <summary>
        /// Builds a Call whose Response has no Request attached. It is used by functions whose
        /// listeners only need the reply.
        /// </summary>
        public static Call CreateCall<TResponse>(string name) where TResponse : Response, new()
        {
            var call = Allocate();
            call.Initialize(name, new TResponse());
            return call;
        }

        /// <summary>
        /// The TResponse constraint guarantees a Request field of type TRequest. That field is set
        /// before Initialize, so the Response already carries it when Execute runs.
        /// </summary>
        public static Call CreateCallEx<TRequest, TResponse>(string name, TRequest req) where TResponse : Response<TRequest>, new()
        {
            var call = Allocate();
            var res = new TResponse();
            res.Request = req;
            call.Initialize(name, res);
            return call;
        }
        
        /// <summary>
        /// Moves a finished Call back to the free list. List.Remove returns false rather than
        /// throwing when the Call is not in the in-flight list.
        /// </summary>
        public static void Deallocate(Call token)
        {
            lock (ms_AllocationLock)
            {
                ms_AllocatedCallOnFlight.Remove(token);
                ms_AllocatedCall.Add(token);
            }
        }
        
        /// <summary>
        /// Example: with free list [A, B], this returns B and leaves [A]. With an empty free list
        /// it creates a new Call. Either way the Call is added to the in-flight list before the
        /// lock is released.
        /// </summary>
        private static Call Allocate()
        {
            Call call;

            lock (ms_AllocationLock)
            {
                if (ms_AllocatedCall.Count == 0)
                {
                    call = new Call();
                }
                else
                {
                    call = ms_AllocatedCall[ms_AllocatedCall.Count - 1];
                    ms_AllocatedCall.RemoveAt(ms_AllocatedCall.Count - 1);
                }

                ms_AllocatedCallOnFlight.Add(call);
            }

            return call;
        }
    }
}
