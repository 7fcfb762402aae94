/*
 * Wraps the Facebook Unity SDK for the game: Start reads its settings from the Facebook module,
 * may start SDK initialisation, and announces the manager on the event bus. When init completes,
 * OnInitComplete may start a login, publishes SessionStart and, if a session already exists,
 * builds userData from the current access token. Building userData triggers FetchMeData, which
 * takes name, first name and business token from a per-user prefs cache or a Graph request. It
 * also loads permissions from the token or from a separate Graph call. Results go out as Login,
 * LoginUserData, LoginFailed and Logout events. FacebookUserData pushes id, first name and avatar
 * to the player held by a UserManager. FacebookLocalUserData is the JSON snapshot kept in prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook.Unity;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using AlraVex;
using Jalbelio.Events;

public class FacebookManager : LanmeLia
{
    /// <summary>
    /// InitCalled by FB does not seems to 
    /// mean that it has indeed completed.
    /// Use this flag as a substitute
    /// and keep using the InitFB and CheckIfAnyCurrentSession methods
    /// </summary>
    public bool ourInitCalled{ get; private set; }
    
    /// <summary>
    /// These flags and the scope are copied from fbModule once in Start and are not read from the
    /// module again afterwards.
    /// </summary>
    protected bool autoInitAtStart;
    public bool autoLoginAtInit;
    protected bool autoFetchMePermissionAtLogin;
    protected bool sendAppEvents;
    protected string[] loginScope;
    
    /// <summary>
    /// Stays null when Start returns early for a disabled module; IsSessionExpied checks for that
    /// before reading session_expired_popup.
    /// </summary>
    private FacebookMHModule fbModule;
    protected FacebookAppEventsManager appEventsManager;
    /// <summary>
    /// One prefs key holds the FacebookLocalUserData JSON, the other a bool login flag that
    /// IsSessionExpied compares with the live session.
    /// </summary>
    private const string localStorageUserDataKey = "localUserDataKey";
    private const string userLoggedInLocalKey = "userLoggedInFBLocalKey";
    /// <summary>
    /// The order here fixes where each value sits in the cached /me list. ApplyMeData finds them
    /// with Array.IndexOf, so name, first_name and token_for_business land at 0, 1 and 2. The count
    /// of three is also the test for a usable cache.
    /// </summary>
    private String[] meFieldsRequired = new string[] { "name", "first_name", "token_for_business" };
    
    
     
    void Start()
    {
        base.Start();
        // A disabled module deactivates the object and returns before listeners are attached and
        // before the provider announcement, so nothing waiting for this manager on the bus is told
        // of it.
        if (!GetMHModule<FacebookMHModule>().enabled.AsBool)
        {
            gameObject.SetActive(false);
            return;
        }
              
        ourInitCalled = false ;
        
        fbModule = GetMHModule<FacebookMHModule>();
        autoInitAtStart = fbModule.auto_init.AsBool;  
        autoLoginAtInit = fbModule.auto_login.AsBool;
        autoFetchMePermissionAtLogin = fbModule.auto_fetch_perms.AsBool;
        // Empty entries are dropped but spaces are kept: "public_profile,,email" gives two scopes,
        // "a, b" gives "a" and " b", and an empty setting gives an empty array.
        loginScope = fbModule.login_scope.AsString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        sendAppEvents = fbModule.send_app_events.AsBool;
        
        // Without auto init, other code must call InitFB; ourInitCalled stays false until
        // OnInitComplete runs.
        if (autoInitAtStart)
            InitFB();
        AttachListeners();
        
        // tell MHBus we're now ready to continue
        EventBus.Instance.Publish<ProviderRequestAsync<FacebookManager>>(
            new ProviderRequestAsync<FacebookManager>(this)
        );
    }

    private void AttachListeners()
    {
        EventBus.Instance.AddListener<FacebookChannel.SessionExpiredAction>(this, AtSessionExpiredAction);
    }

    private void DetachListeners()
    {
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void InitFB()
    {
        Log("FBM", "InitFB called");
        
        // The guard only takes effect once OnInitComplete has run, so two calls made before init
        // finishes both reach FB.Init; OnInitComplete has its own guard for a repeated callback.
        if (ourInitCalled)
        {
            Logger.Info("InitFB canceled, already ourInitCalled");            
            return;
        }
        
        Log("FBM", "FB IsInitialized" + FB.IsInitialized);
       
        try
        {
            // Init completes asynchronously through OnInitComplete; if it throws, the error is
            // only logged and ourInitCalled stays false, so InitFB can be called again.
            FB.Init(OnInitComplete, OnHideUnity);
        }
        catch(Exception e)
        {
            Logger.Error("InitFB error" + e);            
        }
    }


    /// <summary>
    /// This does NOT requires Login to be called.
    /// It checks for current session and get maeData
    /// if there is a session and userData was not build up
    /// yet.
    /// Is it safe to call multiple times.
    /// </summary>
    /// <param name="isLoggedIn">If set to <c>true</c> is logged in.</param>
    public bool CheckIfAnyCurrentSession(bool isLoggedIn)
    {
        // The caller supplies the login state; userData is built only when none exists yet, so
        // repeated calls with true keep the current data. The return value reports the session
        // whether or not data was built.
        if (isLoggedIn)
        {
            if (null == userData)
            {
                Logger.Info("CheckIfAnyCurrentSession found a previous session");
                AfterOnLoginComplete(AccessToken.CurrentAccessToken);
            }
            return true;
        }
        return false;
    }

    public void RefreshUserAccessToken()
    {
        if (FB.IsLoggedIn)
        {
            // The callback only logs the refreshed token; userData.accessToken is not updated
            // here.
            FB.Mobile.RefreshCurrentAccessToken(RefreshCallback);
        }
    }

    private void RefreshCallback(IAccessTokenRefreshResult result)
    {
        if (FB.IsLoggedIn)
        {
            // Login state is checked again because the callback arrives after the request, when
            // the session may have ended.
            Debug.Log("FB token- expires: " + result.AccessToken.ExpirationTime.ToString() + " lastRefresh: " + result.AccessToken.LastRefresh + " persmissions: " + result.AccessToken.Permissions + " userId: " + result.AccessToken.UserId);
        }
    }

    public FacebookUserData userData { get; private set; }

    private FacebookUserData GetFakeUserData()
    {
        string fakeToken = "debug" + MHDeviceID.deviceUniqueIdentifier.Replace("-", string.Empty).Substring(0, 12);
        FacebookUserData dUser = new FacebookUserData(true);

        dUser.TokenForBusiness = fakeToken;
        dUser.FbId = "debug" + MHDeviceID.deviceUniqueIdentifier.Replace("-", string.Empty).Substring(0, 6);
        dUser.Name = "Debug Editor " + UnityEngine.Random.Range(0, 100).ToString("D3");
        dUser.FirstName = "Debug" + UnityEngine.Random.Range(0, 100).ToString("D3");

        SaveUserDataOnStorage(dUser);

        return dUser;
    }

    /// <summary>
    /// Returns null when nothing is stored or when reading or parsing fails; failures are logged,
    /// not thrown.
    /// </summary>
    public FacebookLocalUserData GetLastUserDataFromStorage()
    {
        FacebookLocalUserData localData = null;
        try
        {
            var json = MHPlayerPrefs.GetPref(localStorageUserDataKey, string.Empty).ToString();
            if (string.IsNullOrEmpty(json)) {
                return localData;
            }
            localData = JsonUtility.FromJson<FacebookLocalUserData>(json);
            
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
        return localData;
    }

    /// <summary>
    /// Copies values into the serializable snapshot class because FacebookUserData keeps them in
    /// private fields behind properties. Permissions are not stored, and a null argument leaves the
    /// prefs unchanged.
    /// </summary>
    private void SaveUserDataOnStorage(FacebookUserData userDataToSave)
    {

        if (null != userDataToSave)
        {
            FacebookLocalUserData localData = new FacebookLocalUserData();
            localData.accessToken = userDataToSave.accessToken;
            localData.avatarUrl = userDataToSave.AvatarUrl;
            localData.fbId = userDataToSave.FbId;
            localData.firstName = userDataToSave.FirstName;
            localData.name = userDataToSave.Name;
            localData.tokenForBusiness = userDataToSave.TokenForBusiness;
            try
            {
                var json = JsonUtility.ToJson(localData);
                MHPlayerPrefs.SetPref(localStorageUserDataKey, json);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

    }
    
    /// <summary>
    /// Performs either a read only Login or a Publish Login
    /// based on current FacebookMHModule.login_scope string
    /// Check FB dev site for update scope values.
    /// </summary>
    public void LoginFB() {
        Log("FBM", "LoginFB called for FB APP ID " + FB.AppId);

        // With a live session this returns at once and OnLoginComplete is never called;
        // CheckIfAnyCurrentSession has already built userData if it was missing.
        if (CheckIfAnyCurrentSession(FB.IsLoggedIn))
        {
            return;
        }
        
        try
        {
            // Any scope entry whose name contains "publish" takes the publish path.
            if (loginScope.Any(s => s.Contains("publish")))
            {
                FB.LogInWithPublishPermissions(loginScope, OnLoginComplete);
            }
            else
            {
                FB.LogInWithReadPermissions(loginScope, OnLoginComplete);
            }
        }
        catch(Exception e)
        {
            Logger.Error("LoginFB error" + e);            
        }
    }

    public void FetchPermissions()
    {
        // The response is handled by OnPermissionComplete, which replaces userData.Permissions
        // with the statuses Graph reports.
        FB.API("/me/permissions", HttpMethod.GET, OnPermissionComplete);
    }
    
    /// <summary>
    /// True only when the stored value is exactly "granted". After a token-based load every key
    /// holds "granted", but after a Graph load a key may hold another status such as "declined".
    /// </summary>
    public bool HasPermission(string perm)
    {
        return userData.Permissions != null && userData.Permissions.ContainsKey(perm) && userData.Permissions[perm] == "granted";
    }
    
    

    public bool HasPublishPermission()
    {
        return HasPermission("publish_actions");
    }

    public bool HasFriendsPermission()
    {
        return HasPermission("user_friends");
    }

    
    /// <summary>
    /// The result arrives in OnAskpermission, which replaces the permission set with the token's
    /// list rather than merging in the one asked for.
    /// </summary>
    public void AskPermission(string perm)
    {
        // Like LoginFB, this is a substring test on the permission name, so "publish_actions"
        // takes the publish path.
        if (perm.Contains("publish"))
        {
            FB.LogInWithPublishPermissions(new[] { perm }, OnAskpermission);
        }
        else
        {
            FB.LogInWithReadPermissions(new[] { perm }, OnAskpermission);
        }
    }

    /// <summary>
    /// Returns null unless both a live session and userData exist; AfterOnLoginComplete assigns
    /// userData before calling this, so the avatar gets a URL there.
    /// </summary>
    public string getAvatarURL()
    {
        if (FB.IsLoggedIn && null != userData) {
            return BuildAvatarFacebookUrl(userData.FbId);
            
        }
       
        return null;
    }

    /// <summary>
    /// An empty id gives null; otherwise the URL is the Graph picture endpoint for that id, with no
    /// size parameters.
    /// </summary>
    public static string BuildAvatarFacebookUrl(string fbId)
    {
        
        if (fbId.Length == 0) {
            return null;
        }
        string url = "https://graph.facebook.com/" + fbId + "/picture";
        return url;
    }

    public static string BuildAvatarFacebookUrl(string fbId, int width, int height)
    {

        if (fbId.Length == 0)
        {
            return null;
        }
        string url = "https://graph.facebook.com/" +fbId + "/picture?width=" + width + "&height=" + height;
        return url;
    }
    /// <summary>
    /// Only the query string is built, for appending to the parameterless URL: width 100 and height
    /// 50 give "?width=100&amp;height=50".
    /// </summary>
    public static string GetFBAvatarUrlSizeParams(int width, int height)
    {
        return "?width=" + width + "&height=" + height;
    }

    public void Logout()
    {
        // The token is read before Clear nulls it, so the Logout event still carries the previous
        // business token.
        string fbTokenForBusiness = null != userData ? userData.TokenForBusiness : null;

        // When no session is live nothing happens, even if userData or the stored login flag still
        // exist.
        if (FB.IsLoggedIn) {
            FB.LogOut ();
            if(null != userData)
            {
                // Clear goes through the property setters, so the player also gets the default
                // name and null id and photo.
                userData.Clear ();
                userData = null;
            }
            SaveUserFBLoginStatusOnStorage (false);
            
            EventBus.Instance.Publish(new FacebookChannel.Logout(fbTokenForBusiness));
        }
    }
    
    public void FetchMeData()
    {   
        if (null == userData) {
            Logger.Error("FetchMeData called before Login");
            return;
        }
        
        // The cache is per user: FbId "42" gives the key "fb_me_42_". An absent entry reads as an
        // empty list, and anything other than three entries makes a Graph request for the joined
        // fields.
        string cacheKey = "fb_me_"+userData.FbId+"_";
        var cacheData = new List<string>(MHPlayerPrefs.GetPrefArray (cacheKey, new string[0]));

        Log ("FBM", "FetchMeData cacheData", (cacheData == null?"null":cacheData.ToString ()));
        
        if ((null == cacheData) || cacheData.Count != meFieldsRequired.Length) {
            
            FB.API ("/me?fields=" + string.Join(",", meFieldsRequired), HttpMethod.GET, delegate (IGraphResult result) {

            
        
                // Everything below runs later in the Graph callback, so with no cache
                // LoginUserData is published after AfterOnLoginComplete has already sent Login.
                if (resultIsValid (result)) {

                    cacheData = new List<string> ();
                    
                    // name and first_name are required: if either is missing, the exception is
                    // thrown inside the callback, nothing is cached, and LoginUserData is never
                    // published.
                    if ( result.ResultDictionary.ContainsKey("name") ) {
                        cacheData.Add( result.ResultDictionary["name"] as string );
                    }
                    else {
                        foreach( var e in result.ResultDictionary ) {
                            Debug.Log(e.Key + " : " + e.Value.ToString());        
                        }
                        throw new UnityException("Could not get name from fb dictionary");
                    }
                    
                    if ( result.ResultDictionary.ContainsKey("first_name") ) {
                        cacheData.Add( result.ResultDictionary["first_name"] as string );
                    }
                    else {
                        foreach( var e in result.ResultDictionary ) {
                            Debug.Log(e.Key + " : " + e.Value.ToString());        
                        }
                        throw new UnityException("Could not get first_name from fb dictionary");
                    }

                    // A missing business token becomes a placeholder so the list still has three
                    // entries and gets cached; later calls for the same id reuse the placeholder
                    // without asking Graph again.
                    if (result.ResultDictionary.ContainsKey ("token_for_business")) {
                        cacheData.Add (result.ResultDictionary ["token_for_business"] as string);
                    } else {
                        foreach (var e in result.ResultDictionary) {
                            Debug.Log (e.Key + " : " + e.Value.ToString ());
                        }

                        // the token_for_business is not available for test Apps. 
                        // See http://stackoverflow.com/questions/21656091/is-the-token-for-business-field-unavailable-for-test-apps?rq=1
                        cacheData.Add("dummy_token");
                        Logger.Error("Could not get token_for_business from fb dictionary. Ignore this if you are using a Facebook Test App.");
                    }
                    
                    // The list is written to prefs before it is applied, in the field order that
                    // ApplyMeData's index lookups expect.
                    MHPlayerPrefs.SetPref (cacheKey, cacheData.ToArray ());
                 
                    ApplyMeData (cacheData);

                }
                else {
                    Logger.Error ("FetchMeData invalid result " + result.RawResult + " " + result.ToString ());
                }
        
            });
        }
        else {
            Log ("FBM", "Found /me in cache, no need to call FB");
            ApplyMeData (cacheData);
        }

    }

    /// <summary>
    /// Values are read by their position in meFieldsRequired, saved to prefs, and announced with
    /// LoginUserData. A list of the wrong length only logs an error and leaves userData unchanged.
    /// </summary>
    private void ApplyMeData(List<string> cacheData) {
        if ((null != cacheData && cacheData.Count == meFieldsRequired.Length)) {
            userData.Name = cacheData [Array.IndexOf (meFieldsRequired, "name")];
            userData.FirstName = cacheData [Array.IndexOf (meFieldsRequired, "first_name")];
            userData.TokenForBusiness = cacheData [Array.IndexOf (meFieldsRequired, "token_for_business")];
        
            Log ("FBM", "Name = ", userData.Name, "Firstname = ", userData.FirstName);
            SaveUserDataOnStorage (userData);
            EventBus.Instance.Publish(new FacebookChannel.LoginUserData(userData));

        }
        else {
            Logger.Error ("FetchMeData cacheData malformed at the end");
        }
 
    }

    public bool IsInitialized()
    {
        return FB.IsInitialized;
    }

    /// <summary>
    /// Both a live SDK session and built userData are needed; a session still waiting for
    /// AfterOnLoginComplete counts as false.
    /// </summary>
    public bool isLoggedInAndHasData(){
        return FB.IsLoggedIn && null != userData;
    }
    
    private void OnAskpermission(ILoginResult result)
    {
        Log("FBM", "OnAskpermission", result.ToString());
        
        // Results without a token are ignored, and so are results arriving before userData exists,
        // since SetPermissions writes into userData.
        if (null == result.AccessToken || null == userData)
        {
            return;
        }
        
        SetPermissions(result.AccessToken.Permissions);
    }
    
    private void OnInitComplete()
    {
        // The SDK callback can repeat; the flag makes the work below run only once.
        if (ourInitCalled)
        {
            Logger.Info("OnInitComplete already called.");
            return;
        }
        
        ourInitCalled = true;
        
        // Login is attempted before SessionStart is published. With an existing session, LoginFB
        // already builds userData, so the CheckIfAnyCurrentSession call below finds it and does
        // nothing.
        if (autoLoginAtInit)
        {
            LoginFB();
        }
        
        // The state is read after LoginFB returns, so a login still waiting on its dialog is not
        // yet reflected here.
        bool isLoggedIn = FB.IsLoggedIn;
        
        if (sendAppEvents)
        {
            // The app events manager is fetched only when sending is enabled; otherwise
            // appEventsManager stays null.
            appEventsManager = fbModule.GetAppEventManager();
        }
        
        EventBus.Instance.Publish<FacebookChannel.SessionStart>(new FacebookChannel.SessionStart(isLoggedIn));
        
        CheckIfAnyCurrentSession(isLoggedIn);
        
        
        if (isLoggedIn)
        {
            SaveUserFBLoginStatusOnStorage(true);
        }
    }

    /// <summary>
    /// Set to true after init with a session and after each built login, and to false by Logout and
    /// by a session-expired action.
    /// </summary>
    public void SaveUserFBLoginStatusOnStorage(bool isLoggedIn)
    {
        MHPlayerPrefs.SetPref(userLoggedInLocalKey, isLoggedIn);
    }
    
    private bool UserFBLoginStatusOnStorage(){
        return MHPlayerPrefs.GetPref(userLoggedInLocalKey, false);
    }
    
    /// <summary>
    /// Passed to FB.Init as its visibility callback and left empty.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        
    }
    
    private void OnLoginComplete(ILoginResult result)
    {
        Log("FBM", "FB.Login OnLoginComplete." ,result.ToString());
        
        // The session is checked first, so a cancelled or failed dialog publishes LoginFailed
        // before the result content is examined.
        if (!FB.IsLoggedIn) {   
            Logger.Info("FB.Login failed."  + result.ToString());            
            EventBus.Instance.Publish<FacebookChannel.LoginFailed>(new FacebookChannel.LoginFailed());
            return;
        }
        
        if (!resultIsValid(result)) {   
            Logger.Info("OnLoginComplete result is invalid");            
            EventBus.Instance.Publish<FacebookChannel.LoginFailed>(new FacebookChannel.LoginFailed());
            return;
        }
        
        // will build and dispatch userdata if
        // successfull
        AfterOnLoginComplete (result.AccessToken);
        
    }
    
    /// <summary>
    /// Order matters here: userData must be assigned before getAvatarURL and FetchMeData, because
    /// both do nothing while it is null. An exception while building publishes LoginFailed and
    /// skips Login. An exception raised while publishing Login is only logged.
    /// </summary>
    private void AfterOnLoginComplete(AccessToken accessToken)
    {
        try
        {
            if (null == accessToken)
            {
                Logger.Error("accessToken is null!");
                EventBus.Instance.Publish<FacebookChannel.LoginFailed>(new FacebookChannel.LoginFailed());
                return;
            }

            userData = new FacebookUserData(true);
            userData.accessToken = accessToken.TokenString;
            userData.FbId = accessToken.UserId;
            userData.AvatarUrl = getAvatarURL();

            // This will also dispatch the login event asynchronously
            FetchMeData();
            
            SaveUserFBLoginStatusOnStorage(true);

            
            // With auto fetch, Permissions stays null until OnPermissionComplete arrives, so
            // HasPermission returns false until then.
            if (autoFetchMePermissionAtLogin)
            {
                // perm values will arrive asynchronously 
                FetchPermissions();
            }
            else
            {
                // take permissions from accessToken.permissions
                SetPermissions(accessToken.Permissions);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            EventBus.Instance.Publish<FacebookChannel.LoginFailed>(new FacebookChannel.LoginFailed());
            return;
        }

        try
        {
            EventBus.Instance.Publish<FacebookChannel.Login>(new FacebookChannel.Login(userData));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }




    private void OnPermissionComplete(IGraphResult result)
    {
        Log("FBM", "OnPermissionComplete" + result.ToString());
        if (!resultIsValid(result))
        {
            Logger.Error("OnPermissionComplete invalid result");
            return;
        }

        if (null == result.ResultDictionary)
        {
            Logger.Error("OnPermissionComplete ResultDictionary is null");
            return;
        }
        
        
        // "data" is required
        // https://developers.facebook.com/docs/graph-api/reference/user/permissions
        if (result.ResultDictionary.ContainsKey("data")){
            // The "as List<object>" cast makes the compiler choose the Graph overload of
            // SetPermissions, not the token one.
            SetPermissions(result.ResultDictionary["data"] as List<System.Object>);
        }
        else {
            Logger.Error("OnPermissionComplete response contains to 'data' ");
        }
            
    }

    /// <summary>
    /// Every name in the token becomes "granted" in a new dictionary, so permissions missing from
    /// the list are dropped from userData.
    /// </summary>
    private void SetPermissions (IEnumerable<string> grantedPermissions)
    {
        Log ("FBM", "SetPermissions Found permission in access token", grantedPermissions.ToString());
        userData.Permissions = new Dictionary<string, string> ();
        foreach (var perm in grantedPermissions) {
            userData.Permissions [perm] = "granted";
                
            Log ("FBM", "SetPermissions Found permission in access token", perm);
        }
    }
    
    /// <summary>
    /// Each Graph entry is a dictionary whose status is kept as given: permission "email" with
    /// status "declined" stores "declined", so HasPermission("email") is false. Entries that are
    /// not dictionaries, or whose values are not strings, are skipped.
    /// </summary>
    private void SetPermissions(List<System.Object> listPerm)
    {
        this.Log("FBM", "SetPermissions Found /me/permission ", listPerm.ToString());
        userData.Permissions = new Dictionary<string, string>();
        
        if (null == listPerm) {
            this.Log("FBM", "SetPermissions listPerm is null");
            return;
        }
                
            
        foreach (var e in listPerm)
        {
            var obj = e as Dictionary<string, object>;
            if (null == obj) {
                this.Log("FBM", "SetPermissions objD is null");
                continue;
            }
                        
            string permission = obj["permission"] as string;
            string status = obj["status"] as string;
            if (null == permission || null == status) {
                this.Log("FBM", "SetPermissions permission or status is null");
                continue;
            }
            userData.Permissions[permission] = status;
            this.Log("FBM", "SetPermissions Found permission", permission, status);
          }
    }
    
    /// <summary>
    /// Both conditions are needed: no error text, and a non-empty raw body. An empty body with no
    /// error still counts as invalid.
    /// </summary>
    private bool resultIsValid(IResult result)
    {
        return string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult);
    }
    
    
    private void AtSessionExpiredAction(FacebookChannel.SessionExpiredAction e)
    {
        // Only an expired session with the user logged out resets state: the stored flag is
        // cleared and userData dropped. No FB.LogOut call or Logout event follows.
        if (!e.userLoggedIn) {
            SaveUserFBLoginStatusOnStorage (false);
            if (null != userData) {
                userData.Clear();
                userData = null;
            }
        }
    }

    public bool IsSessionExpied(){
        // True when the stored flag says the user was logged in, no live session with data exists,
        // and the module enables the popup. After AtSessionExpiredAction clears the flag, it
        // returns false.
        if (UserFBLoginStatusOnStorage () && !isLoggedInAndHasData() && null != fbModule && fbModule.session_expired_popup.AsBool)
        {
            return true;
        }
        return false;
    }
}

/// <summary>
/// The FbId, FirstName and AvatarUrl setters forward values to the UserManager's player, and
/// TokenForBusiness publishes an update event. Name and Permissions are plain storage. Constructing
/// with isUserData false turns off all of these side effects.
/// </summary>
public class FacebookUserData: BelriLin
{
    public string accessToken;
    private string name;
    private string firstName;
    private Dictionary<string, string> permissions;
    private string fbId;
    private string avatarUrl;
    private string tokenForBusiness;
    private UserManager userManager;    
    private bool isUserData = true;

    public FacebookUserData(bool isUserData)
    {
        this.isUserData = isUserData;
        
        // Each instance listens for the UserManager provider event and keeps its instance; the
        // forwarding setters above read it.
        EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.UserManager>>(this, (ProviderRequestAsync<AlraVex.UserManager> ev) => {
            userManager = ev.instance; 
        });
    }

    public string FbId
    {
        get
        {
            return fbId;
        }
        set
        {
            fbId = value;
            if (isUserData)
            {                
                userManager.userPlayer.SetFacebookId(fbId);             
            }            
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;    
        }
    }

    public string FirstName
    {
        get
        {
            return firstName;
        }
        set
        {
            firstName = value;
            if (isUserData)
            {
                userManager.userPlayer.SetFirstName(firstName);
            }
        }
    }

    public string AvatarUrl
    {
        get
        {
            return avatarUrl;
        }
        set
        {
            avatarUrl = value;

            if (isUserData)
            {
                Logger.Info("Set Photo path from FB " + avatarUrl);
                userManager.userPlayer.SetPhotoPath(avatarUrl);
            }
        }
    }

    public Dictionary<string, string> Permissions
    {
        get
        {
            return permissions;
        }
        set
        {
            permissions = value;
        }
    }

    public string TokenForBusiness
    {
        get
        {
            return tokenForBusiness;
        }
        set
        {
            tokenForBusiness = value;
            if(isUserData)
                EventBus.Instance.Publish(new PlayerPropertiesChannel.FacebookBusinessTokenUpdate(tokenForBusiness));
        }
    }
    
    public void Clear()
    {
        accessToken = null;
        // Name is reset to the player's default name rather than null, and FirstName is left as it
        // was. The other setters push null to the player and publish a null business token.
        Name = userManager.userPlayer.GetDefaultName();
        AvatarUrl = null;
        FbId = null;
        Permissions = null;
        TokenForBusiness = null;
    }    
    
    override  public string ToString(){
        // Prints the id, the name and the raw access token.
        return string.Format("[FacebookUserData {0} {1} {2}]", fbId, name, accessToken);
    }
}

/// <summary>
/// Public fields plus Serializable let JsonUtility round-trip this snapshot. SaveUserDataOnStorage
/// writes it and GetLastUserDataFromStorage reads it back; it has no permissions field.
/// </summary>
[System.Serializable]
public class FacebookLocalUserData
{
    public string accessToken;
    public string name;
    public string firstName;
    public string fbId;
    public string avatarUrl;
    public string tokenForBusiness;
}
