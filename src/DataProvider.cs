using System;
using System.Collections;
using System.Data;
using System.Xml;

using U8Portal.Rights;

namespace U8Portal.Data
{
	/// <summary>
	/// The portal's data layer: every member that a concrete provider implements
	/// </summary>
	public abstract class DataProvider
	{
		private static DataProvider _instance = null;

		/// <summary>
		/// The provider the portal runs on
		/// </summary>
		public static DataProvider Instance()
		{
			if (_instance == null)
				_instance = new SqlCacheDataProvider();
			return _instance;
		}

		public abstract Connection PortalConnection { get; set; }
		public abstract Connection SystemConnection { get; }
		public abstract int AddPortal(string portalAlias, string portalName, string portalPath);
		public abstract int CreatePortal(int solutionID, string portalAlias, string portalName, string portalPath, bool useSingleUserBase);
		public abstract void CreatePortalPath(string portalPath);
		public abstract void DeletePortal(int portalID);
		public abstract IDataReader GetPortals();
		public abstract IDataReader GetTemplates();
		public abstract void UpdatePortalInfo(int portalID, string portalName, string portalPath, bool alwaysShow);
		public abstract void UpdatePortalSetting(int portalID, string key, string value);
		public abstract string GetPortalSetting(int portalID, string key);
		public abstract Guid AddGeneralModuleDefinitions(Guid GeneralModDefID, string FriendlyName, string DesktopSrc, string MobileSrc, string AssemblyName, string ClassName, bool Admin, bool Searchable, string systemID, int actionSrcType, string actionSrc, string navigationTarget, string navigationURL, string description, string IsFixed, string URLParam);
		public abstract int AddModule(int tabID, int moduleOrder, string paneName, string title, int moduleDefID, int cacheTime, string editRoles, string viewRoles, string addRoles, string deleteRoles, string PropertiesRoles, bool showMobile, string publishingRoles, bool supportWorkflow, bool showEveryWhere, bool supportCollapsable);
		public abstract void AddModuleActions(Guid moduleGUID, string actionID, string actionName, int grade, int end, string parentActionID, string permID);
		public abstract void AddModuleDefaultActions(Guid moduleGUID, string actionID, string actionName, string permID, int support);
		public abstract void DeleteModule(int moduleID);
		public abstract void DeleteModuleActions(Guid defID);
		public abstract void DeleteModuleDefaultActions(Guid defID);
		public abstract void DeleteModuleDefinition(Guid defID);
		public abstract IDataReader GetCurrentModuleDefinitions(int portalID);
		public abstract IDataReader GetCurrentModuleDefinitions(int portalID, string lang);
		public abstract IDataReader GetCurrentModuleDefinitions(int portalID, string lang, string systemID);
		public abstract IDataReader GetDeploiedModule(string moduleGUID);
		public abstract Guid GetGeneralModuleDefinitionByName(string moduleName);
		public abstract IDataReader GetModuleDefinitionByID(int moduleId);
		public abstract int GetModuleDefinitionByGuid(int portalID, Guid guid);
		public abstract int GetModuleDefinitionByName(int portalID, string moduleName);
		public abstract IDataReader GetModuleDefinitions();
		public abstract Guid GetModuleGuid(int moduleID);
		public abstract IDataReader GetModuleInUse(Guid defID);
		public abstract DataTable GetModulesAllPortals();
		public abstract IDataReader GetModulesByName(string moduleName, int portalID);
		public abstract DataTable GetModulesSinglePortal(int PortalID);
		public abstract IDataReader GetSingleModuleDefinition(Guid GeneralModDefID);
		public abstract IDataReader GetSolutionModuleDefinitions(int solutionID);
		public abstract IDataReader GetSolutions();
		public abstract void UpdateGeneralModuleDefinitions(Guid GeneralModDefID, string FriendlyName, string DesktopSrc, string MobileSrc, string AssemblyName, string ClassName, bool Admin, bool Searchable, string systemID, int actionSrcType, string actionSrc, string navigationTarget, string navigationURL, string description, string IsFixed);
		public abstract int UpdateModule(int tabID, int moduleID, int moduleOrder, string paneName, string title, int cacheTime, string editRoles, string viewRoles, string addRoles, string deleteRoles, string PropertiesRoles, string moveModuleRoles, string deleteModuleRoles, bool showMobile, string publishingRoles, bool supportWorkflow, string ApprovalRoles, bool showEveryWhere, bool supportCollapsable);
		public abstract void UpdateModuleDefinitions(Guid GeneralModDefID, int portalID, bool ischecked);
		public abstract void UpdateModuleOrder(int ModuleID, int ModuleOrder, string pane);
		public abstract void UpdateModuleSetting(int moduleID, string key, string value);
		public abstract int AddModule(int tabID, int moduleOrder, string paneName, string title, int moduleDefID, int cacheTime, string editRoles, string viewRoles, string addRoles, string deleteRoles, string PropertiesRoles, bool showMobile, string publishingRoles, bool supportWorkflow, bool showEveryWhere, bool supportCollapsable, bool isCostom);
		public abstract int AddFixTab(int tabID);
		public abstract int AddTab(int portalID, string tabName, int tabOrder);
		public abstract int AddTab(int portalID, string tabName, string Roles, int tabOrder);
		public abstract void ChangeIsDeploy(int tabID, bool IsDeploy);
		public abstract bool CheckIsDeploy(int tabID);
		public abstract void ClearCurrentTabCache();
		public abstract void ClearSysTopTabRelation(string sysID);
		public abstract void ClearTab();
		public abstract void DeleteFixTab(int tabID);
		public abstract void DeleteTab(int tabID, RightsProvider rm);
		public abstract int GetMaxTabID();
		public abstract IDataReader GetModuleByTabID(int TabID);
		public abstract ArrayList GetNeedMapAccountForOA();
		public abstract IDataReader GetPerdefineTab(int portalID);
		public abstract XmlNode GetSingleTab(int tabID);
		public abstract System.Collections.Hashtable GetSingleTabLangs(string tabid, string langlist);
		public abstract string[] GetSysTopTabRelation(string sysID);
		public abstract XmlDocument GetTabCrumbs(int tabID);
		public abstract IDataReader GetTabParent(int portalID, int tabID);
		public abstract IDataReader GetTabsEndGrade(int portalID, int tabID);
		public abstract IDataReader GetTabsFlat(int portalID, string uid, string currentLang, bool isMapOA);
		public abstract IDataReader GetTabsFlat(int portalID, bool forceLoad, string uid, string currentLang, bool isMapOA);
		public abstract IDataReader GetTabsinTab(int portalID, int tabID);
		public abstract ArrayList GetTabsParent(int portalID, int tabID);
		public abstract ArrayList GetTabsParent(int portalID, int tabID, string lang, bool isMapOA);
		public abstract void RegisterSysTopTabRelation(int tabID, string SysID);
		public abstract void UpdateFixTabOrder(int tabID, int tabOrder);
		public abstract void UpdateTab(int portalID, int tabID, int parentTabID, string tabName, int tabOrder, string authorizedRoles, string mobileTabName, bool showMobile);
		public abstract void UpdateTabCustomSettings(int tabID, string key, string value);
		public abstract void UpdateTabOrder(int tabID, int tabOrder);
		public abstract System.Collections.ArrayList GetAllTabID();
		public abstract IDataReader GetAllTabs(string lang);
		public abstract IDataReader GetTabCustomSettings(int tabid);
		public abstract Guid GetModuleGUIDByModuleID(string moduleID);
		public abstract Guid GetGUIDbyDefId(string defId);
		public abstract string GetPermIDByModuleGUID(string moduleGUID,string actionName);
		public abstract string GetUserFullNameByUserID(string userID);
		public abstract string GetUserIDByUserFullName(string userName);
		public abstract System.Collections.ArrayList GetDataManager(U8Portal.Rights.RightsProvider rp);
		public abstract int AddRole(int portalID, string roleName);
		public abstract int AddUser(string fullName, string email, string password, int portalID);
		public abstract int AddUser(int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva, string cFiscale, string phone, string fax, string password, string email, bool sendNewsletter);
		public abstract void AddUserRole(int roleID, int userID);
		public abstract void DeleteRole(int roleID);
		public abstract void DeleteUser(int userID);
		public abstract void DeleteUserRole(int roleID, int userID);
		public abstract IDataReader GetCurrentUser(string email, int portalID);
		public abstract int GetCurrentUserID(string UserEmail, int portalID);
		public abstract IDataReader GetPortalRoles(int portalID);
		public abstract IDataReader GetRoleMembers(int roleID);
		public abstract string[] GetRoles(string email, int portalID);
		public abstract IDataReader GetRolesByUser(string email, int portalID);
		public abstract IDataReader GetSingleUser(string email, int portalID);
		public abstract IDataReader GetSingleUser(string email, int portalID,string IDLang);
		public abstract IDataReader GetUncheckedUsers(int portalID);
		public abstract DataSet GetUsers(int portalID);
		public abstract int GetUsersCount(int portalID);
		public abstract IDataReader GetUsersNoPassword(int portalID);
		public abstract IDataReader GetUsersReader(int portalID);
		public abstract void UpdateRole(int roleID, string roleName);
		public abstract void UpdateUser(int oldUserID, int userID, int portalID, string name, string password, string email);
		public abstract void UpdateUser(int userID, string name, string email, string password, int portalID, bool SendNewsletter);
		public abstract int UpdateUser(int userID, string Name, string Company, string Address, string City, string Zip, string Phone, string Fax, string PIva, string CFiscale, bool SendNewsletter, string IDCountry, int IDState);
		public abstract void UpdateUser(int userID, int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva,  string cFiscale, string phone, string fax, string email, bool sendNewsletter);
		public abstract void UpdateUser(int userID, int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva, string cFiscale, string phone, string fax, string password, string email, bool sendNewsletter);
		public abstract void UpdateUser(int oldUserID, int userID, int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva, string cFiscale, string phone, string fax, string password, string email, bool sendNewsletter);
		public abstract void UpdateUserCheckEmail(int userID, int CheckedEmail);
		public abstract void UpdateUserSetPassword(int userID, string Password);
		public abstract void UpdateUserPwd(string userID, string userPwd);
		public abstract bool CheckUserWithPwd(string userID, string userPwd);
		public abstract DataTable GetUFSubSystems();
		public abstract DataTable GetUFSubSystemSettings(string sysId, string lang);
		public abstract int DeleteUFSubSystem(string sysId);
		public abstract int AddUFSubSystemSettings(string SystemID, string SystemName, string SystemVersion, string AppServerName, string AppServerPort, string AppServerURL, string LoginURL, bool IsAvailable, string Description, System.Collections.Hashtable CustomSettings);
		public abstract bool UpdateUFSubSystemSettings(string SystemID, string SystemName, string SystemVersion, string AppServerName, string AppServerPort, string AppServerURL, string LoginURL, bool IsAvailable, string Description, System.Collections.Hashtable Settings);
		public abstract DataSet GetSingleUFSubSystemSettings(string systemID);
		public abstract IDataReader GetProfile(string uid, int portalId);
		public abstract void CreateProfile(string uid, int portalId);
		public abstract void UpdateProfile(string uid, int portalId, string profileData);
		public abstract void UpdateUsersOnline(Hashtable userList);
		public abstract void DeleteUsersOnline(int time);
		public abstract DataTable GetUserOnline();
		public abstract Hashtable GetPortalSettingsProfile(string uid);
		public abstract void CreateModuleProfile(string UserID, string ProfileData);
		public abstract string GetModuleProfile(string UserID);
		public abstract string GetModuleProfile(string UserID, string connString);
		public abstract void UpdateModuleProfile(string UserID, string ProfileData);
		public abstract void DeleteModuleProfile(string UserID);
		public abstract void CreateTabProfile(string UserID, string profileData);
		public abstract string GetTabProfile(string UserID);
		public abstract string GetTabProfile(string UserID, string connString);
		public abstract void UpdateTabProfile(string UserID, string profileData);
		public abstract void DeleteTabProfile(string UserID);
		public abstract void CloneModules4Profile(string uid);
		public abstract void CloneTabs4Profile(string uid);
		public abstract System.Collections.ArrayList GetTabIDTemplate();
		public abstract int GetTabIDByModuleGUID(string moduleGuid);
		public abstract int GetTabIDByModuleGUID(string uid, string moduleGuid, string connString);
	}
}
