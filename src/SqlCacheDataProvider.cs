/*
 * Implements the portal's data provider on SQL Server in two styles. Shared records such as
 * portals, module definitions, actions, roles and sub-systems go through stored procedures or
 * parameterised SQL. Each user's tabs and placed modules live as one XML string per user in
 * rb_Tabs_Profile and rb_Modules_Profile. Tab and module edits read the current user's string,
 * load it into an XmlDocument, change it through XPath and write the whole string back, dropping
 * the profile cache around the write; they need the profile row first, which CloneTabs4Profile and
 * CloneModules4Profile create. Connections come from the session-held PortalConnection, and
 * several lookups sit in CurrentCache.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using System.Xml;
using System.IO;

using U8Portal;
using U8Portal.Configuration;
using U8Portal.Caching;
using U8Portal.Logging;
using U8Portal.Helpers;
using U8Portal.Settings;
using U8Portal.Framework;
using U8Portal.Rights;
using U8Portal.Data;

using SelsaRo.U8.Portal.Security.Components;
using SelsaRo.U8.Portal.Security.Login;

using Esperantus;

using System.Collections.Generic;


namespace U8Portal.Data
{
	/// <summary>
	/// Every method that opens its own SqlConnection builds the string from the current session's
	/// PortalConnection on each call, so one instance serves whichever database the session points
	/// at. Methods that use SqlHelperWrapper pass no connection string at all.
	/// </summary>
	public class SqlCacheDataProvider : DataProvider
	{
		#region Private Variables
		private Connection _connection = null;
		#endregion 
		
		private void InitConnection()
		{
			if (_connection == null)
				_connection = Portal.PortalDefaultConnection;
		}

		/// <summary>
		/// Recomputed on every call from PortalConnection, so a session that switches connection
		/// takes effect at its next data call without rebuilding this provider.
		/// </summary>
		private string GetConnectionString()
		{
			return PortalConnection.BuildSqlServerConnString();
		}

        /// <summary>
        /// Uses the same server and credentials as the portal connection, but the database is the
        /// fixed one named in SystemConnection. The ua_user lookups and the password methods read
        /// and write there.
        /// </summary>
        private string GetUFSystemConnectionString()
        {
            return SystemConnection.BuildSqlServerConnString();
        }

		/// <summary>
		/// Per-session connection: a value stored under the session key "PortalConnection" wins,
		/// otherwise Portal.PortalDefaultConnection is returned. Both branches read
		/// HttpContext.Current.Session first. Outside a web request, or without session state, this
		/// getter throws NullReferenceException, and so does every method that builds a connection
		/// string from it.
		/// </summary>
		public override U8Portal.Data.Connection PortalConnection
		{
			get
			{
				if (HttpContext.Current.Session["PortalConnection"] != null)
				{
					return (Connection)HttpContext.Current.Session["PortalConnection"];
				}
				else
				{
					return Portal.PortalDefaultConnection;
				}
			}
			set
			{
				// Stored in the session, so later requests of the same user keep it while other
				// users' sessions are unaffected.
				HttpContext.Current.Session["PortalConnection"] = value;
				this._connection = value;
			}
		}

		/// <summary>
		/// 数据库连接信息
		/// </summary>
		public override U8Portal.Data.Connection SystemConnection
		{
			get
			{
				// A new Connection is built on each read. It copies server, user ID and password
				// from PortalConnection and changes only the database name, so it always follows
				// the session's current server.
				Connection conn = new Connection(
					PortalConnection.Server,
					"UFSystem",
					PortalConnection.UserID,
					PortalConnection.Password);
				
				return conn;
			}
		}

		#region SQLHELPER
		/// <summary>
		/// Turns a CLR null into DBNull.Value, the form SqlParameter needs to send SQL NULL; any
		/// other value passes through unchanged.
		/// </summary>
		private object GetNull(object Field)
		{
			return (Field != null) ? Field : System.DBNull.Value;
		}

		/// <summary>
		/// Works in the reverse direction, for reads: DBNull becomes the four-letter text "NULL".
		/// That is why profile XML built by the clone methods carries "NULL" for empty columns, the
		/// same text AddTab writes for ParentTabID and TabLayout. A C# null, as opposed to DBNull,
		/// reaches ToString and throws NullReferenceException.
		/// </summary>
		private string GetField(object Field)
		{
			return ((Field == System.DBNull.Value)? "NULL" : Field.ToString()) ;
		}
		#endregion

		#region Portal

		/// <summary>
		/// Creates a portal
		/// </summary>
		/// <param name="portalAlias"></param>
		/// <param name="portalName"></param>
		/// <param name="portalPath"></param>
		/// <returns></returns>
		public override int AddPortal(string portalAlias, string portalName, string portalPath)
		{
			// Parameters are collected into an array for SqlHelperWrapper, which receives no
			// connection string here and resolves the connection itself. The methods below instead
			// open a SqlConnection from GetConnectionString.
			SqlParameter parPortalAlias = new SqlParameter("@PortalAlias", SqlDbType.NVarChar, 128);
			parPortalAlias.Value = portalAlias;

			SqlParameter parPortalName = new SqlParameter("@PortalName", SqlDbType.NVarChar, 128);
			parPortalName.Value = portalName;

			SqlParameter parPortalPath	= new SqlParameter("@PortalPath", SqlDbType.NVarChar, 128);
			parPortalPath.Value = portalPath;

			// A new portal starts with the edit-button flag off; UpdatePortalInfo is the method
			// that sets it afterwards.
			SqlParameter parAlwaysShowEditButton = new SqlParameter("@AlwaysShowEditButton", SqlDbType.Bit, 1);
			parAlwaysShowEditButton.Value = false;

			// Output-only: rb_AddPortal fills it. The unboxing cast in the return throws
			// InvalidCastException if the procedure leaves it as DBNull.
			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int, 4);
			parPortalID.Direction = ParameterDirection.Output;

			// For a stored-procedure command SqlClient binds parameters by name, so this array
			// order does not have to match the procedure's declaration.
			SqlParameter[] arParams = new SqlParameter[5];
			arParams[0] = parPortalAlias;
			arParams[1] = parPortalName;
			arParams[2] = parPortalPath;
			arParams[3] = parAlwaysShowEditButton; 
			arParams[4] = parPortalID;
			SqlHelperWrapper.ExecuteNonQuery(CommandType.StoredProcedure,"rb_AddPortal",arParams);

			return (int) parPortalID.Value;
		}


		/// <summary>
		/// Creates a new portal from a specific solution
		/// </summary>
		/// <param name="solutionID"></param>
		/// <param name="portalAlias"></param>
		/// <param name="portalName"></param>
		/// <param name="portalPath"></param>
		/// <param name="useSingleUserBase"></param>
		/// <returns></returns>
		public override int CreatePortal(int solutionID, string portalAlias, string portalName, string portalPath, bool useSingleUserBase)
		{
			// Order matters. The portal row comes first because every later call needs its ID;
			// then the solution's modules are enabled, then the optional admin role and user, the
			// two tabs, the admin and login modules, and finally the folders. Everything except
			// AddPortal and CreatePortalPath runs through DataProvider.Instance(), so the
			// configured provider, not necessarily this instance, handles those calls.
			int portalID;
			DataProvider dp = DataProvider.Instance();

			portalID = this.AddPortal(portalAlias, portalName, portalPath);

			// add all general module definitions supported by the solution
			IDataReader moduleDefs = dp.GetSolutionModuleDefinitions(solutionID);
			// The reader stays open while each row issues another command. The finally block
			// closes it even when UpdateModuleDefinitions throws part-way, and the definitions
			// enabled before the failure stay enabled.
			try
			{
				while (moduleDefs.Read())
					dp.UpdateModuleDefinitions(new Guid(moduleDefs["GeneralModDefID"].ToString()), portalID, true);
			}
			finally
			{
				moduleDefs.Close();
			}

			// With a single user base the users are shared across portals, so no portal-specific
			// admin role or user is created.
			if (!useSingleUserBase)
			{
				// create a role called 'admin'
				string adminName = "admin";
				// Role first, then user, then the link: AddUserRole needs both IDs returned by the
				// two inserts, so these three calls cannot be reordered.
				int roleID = dp.AddRole(portalID, "admin");

				// injects a user as member of 'admin' role
				int userID = dp.AddUser("admin", adminName, "admin", portalID);
				dp.AddUserRole(roleID, userID);
			}

			// add home tab
			int homeTabId = dp.AddTab(portalID, "Home", 1);

			// add admin tab
			int adminTabId = dp.AddTab(portalID, "Administration", "admin;", 9999);

            // default generic module definition GUIDs
            Guid htmlGuid = new Guid("{0B113F51-FEA3-499A-98E7-7B83C192FDBB}");
            // These values serve only as keys passed to UpdateModuleDefinitions and
            // GetModuleDefinitionByGuid below.
            Guid settingsGuid = new Guid("{EBBB01B1-FBB5-4E79-8FC4-59BCA1D0554E}");
            Guid tabsGuid = new Guid("{1C575D94-70FC-4A83-80C3-2087F726CBB3}");
            Guid rolesGuid = new Guid("{A406A674-76EB-4BC1-BB35-50CD2C251F9C}");
            Guid loginGuid = new Guid("{A0F1F62B-FDC7-4DE5-BBAD-A5DAF31D960A}");
            Guid usersGuid = new Guid("{B6A48596-9047-4564-8555-61E3B31D7272}");
            Guid modulesGuid = new Guid("{5E0DB0C7-FD54-4F55-ACF5-6ECF0EFA59C0}");
            Guid linksGuid = new Guid("{25E3290E-3B9A-4302-9384-9CA01243C00F}");

            //add admin modules
			dp.UpdateModuleDefinitions(htmlGuid, portalID, true);
			// Each admin module is placed in two steps. UpdateModuleDefinitions enables the
			// general definition for the new portal, then GetModuleDefinitionByGuid turns GUID
			// plus portal into the int definition ID that AddModule takes. The HTML and links
			// definitions are only enabled; no instance of them is placed.
			dp.UpdateModuleDefinitions(settingsGuid, portalID, true);
			// This module goes on the Administration tab created above with order 9999 and role
			// string "admin;". Home got order 1 and, through the three-argument AddTab,
			// "Everyone;". Orders 1 to 4 put Site Settings, Tabs, Security Roles and Manage Users
			// in that sequence within ContentPane.
			dp.AddModule(adminTabId, 1, "ContentPane", "Site Settings", dp.GetModuleDefinitionByGuid(portalID, settingsGuid), 0, "admin;", "Everyone;", "admin;", "admin;", "admin;", false, "", false, false, false);
			dp.UpdateModuleDefinitions(tabsGuid, portalID, true);
			dp.AddModule(adminTabId, 2, "ContentPane", "Tabs", dp.GetModuleDefinitionByGuid(portalID, tabsGuid), 0, "admin;", "Everyone;", "admin;", "admin;", "admin;", false, "", false, false, false);
			dp.UpdateModuleDefinitions(rolesGuid, portalID, true);
			dp.AddModule(adminTabId, 3, "ContentPane", "Security Roles", dp.GetModuleDefinitionByGuid(portalID, rolesGuid), 0, "admin;", "Everyone;", "admin;", "admin;", "admin;", false, "", false, false, false);
			dp.UpdateModuleDefinitions(usersGuid, portalID, true);
			dp.AddModule(adminTabId, 4, "ContentPane", "Manage Users", dp.GetModuleDefinitionByGuid(portalID, usersGuid), 0, "admin;", "Everyone;", "admin;", "admin;", "admin;", false, "", false, false, false);
			dp.UpdateModuleDefinitions(modulesGuid, portalID, true);
			// Modules is the only admin module placed in RightPane; its order 1 is stored together
			// with that pane name.
			dp.AddModule(adminTabId, 1, "RightPane", "Modules", dp.GetModuleDefinitionByGuid(portalID, modulesGuid), 0, "admin;", "Everyone;", "admin;", "admin;", "admin;", false, "", false, false, false);

			//add module for login
			dp.UpdateModuleDefinitions(loginGuid, portalID, true);
			// The login module goes to the Home tab with order -1, below the orders of 0 and up
			// used elsewhere in this method. Its view-role string adds "Unauthenticated Users;" to
			// "admin;".
			dp.AddModule(homeTabId, -1, "leftPane", "Login", dp.GetModuleDefinitionByGuid(portalID, loginGuid), 0, "admin;", "Unauthenticated Users;admin;", "admin;", "admin;", "admin;", false, "", false, false, false);
			dp.UpdateModuleDefinitions(linksGuid, portalID, true);

			// create friendly folders
			this.CreatePortalPath(portalPath);

			// The folders were created just before this return from the raw portalPath.
			// CreatePortalPath cleans its own copy, so a stored path of "my.site" gets the folder
			// "_mysite".
			return portalID;
		}


		/// <summary>
		/// Create portal folders stored in /_folders/portalname
		/// </summary>
		/// <param name="portalPath"></param>
		public override void CreatePortalPath(string portalPath)
		{
			// remove harmful characters
			portalPath = portalPath.Replace("/", "");
			// Together with the slash removal above, backslashes and dots are stripped and an
			// underscore prefix is added when absent. For example, "a/b\c.d" becomes "abcd" and
			// then "_abcd", while "_docs" stays "_docs". This keeps the name to one folder level
			// under the application root.
			portalPath = portalPath.Replace("\\", "");
			portalPath = portalPath.Replace(".", "");
			if (!portalPath.StartsWith("_")) portalPath = "_" + portalPath;

			// espand path to the real path
			string portalAbsolutePath = HttpContext.Current.Server.MapPath(U8Portal.Settings.Path.ApplicationRoot + "/" + portalPath);
			// The folder sits at ApplicationRoot plus the cleaned name, turned into a disk path by
			// MapPath, which needs a current HTTP request.
			if (!Directory.Exists(portalAbsolutePath)) Directory.CreateDirectory(portalAbsolutePath);
			string[] baseFolders = {"images", "polls", "documents", "xml"};

			// GetUpperBound(0) is 3 for the four names, so i runs 0 to 3. Each subfolder is
			// created only when missing, so running this again on an existing portal leaves its
			// files alone.
			for(int i=0; i<=baseFolders.GetUpperBound(0); i++)
			{
				if (!Directory.Exists(portalAbsolutePath + "\\" + baseFolders[i]))
					Directory.CreateDirectory(portalAbsolutePath + "\\" + baseFolders[i]);
			}
		}

		/// <summary>
		/// Deletes complete a portal
		/// </summary>
		/// <param name="portalID"></param>
		public override void DeletePortal(int portalID)
		{
			// Deletes the portal through rb_DeletePortal on a connection opened just for this
			// call. The folders made by CreatePortalPath are left on disk.
			string connectionString = GetConnectionString();
			
			SqlConnection myConnection = new SqlConnection(connectionString);
			SqlCommand myCommand = new SqlCommand("rb_DeletePortal", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int, 4);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);
			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}


		/// <summary>
		/// Reader of all avaialble portals
		/// </summary>
		/// <returns></returns>
		public override IDataReader GetPortals()
		{
			// The reader is opened with CommandBehavior.CloseConnection, so the connection stays
			// open until the caller closes the reader. Every reader-returning method in this class
			// built this way hands that duty to its caller.
			string connectionString = GetConnectionString();

			SqlConnection myConnection = new SqlConnection(connectionString);
			SqlCommand myCommand = new SqlCommand("rb_GetPortals", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			
		}


		public override IDataReader GetTemplates()
		{
			// Templates are the same rows as portals, so any existing portal can serve as a
			// template.
			return GetPortals();
		}

		/// <summary>
		/// Updates portal name and path
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="portalName"></param>
		/// <param name="portalPath"></param>
		/// <param name="alwaysShow"></param>
		public override void UpdatePortalInfo(int portalID, string portalName, string portalPath, bool alwaysShow)
		{
			// Writes name, path and the edit-button flag in one procedure call. With the
			// NVarChar(128) sizes, SqlClient cuts longer names or paths to 128 characters before
			// sending them.
			string connectionString = GetConnectionString();
			
			SqlConnection myConnection = new SqlConnection(connectionString);
			SqlCommand myCommand = new SqlCommand("rb_UpdatePortalInfo", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int, 4);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);

			SqlParameter parPortalName = new SqlParameter("@PortalName", SqlDbType.NVarChar, 128);
			parPortalName.Value = portalName;
			myCommand.Parameters.Add(parPortalName);
			
			SqlParameter parPortalPath = new SqlParameter("@PortalPath", SqlDbType.NVarChar, 128);
			parPortalPath.Value = portalPath;
			myCommand.Parameters.Add(parPortalPath);

			SqlParameter parAlwaysShowEditButton = new SqlParameter("@AlwaysShowEditButton", SqlDbType.Bit, 1);
			parAlwaysShowEditButton.Value = alwaysShow;
			myCommand.Parameters.Add(parAlwaysShowEditButton);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// Updates complete a specific portal definition
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public override void UpdatePortalSetting(int portalID, string key, string value)
		{
			// The parameter sizes cap setting names at 50 characters and values at 256. Whether an
			// existing key is replaced or a second row is added is decided by
			// rb_UpdatePortalSetting.
			string connectionString = GetConnectionString();

			SqlConnection myConnection = new SqlConnection(connectionString);
			SqlCommand myCommand = new SqlCommand("rb_UpdatePortalSetting", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int, 4);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);

			SqlParameter parSettingName = new SqlParameter("@SettingName", SqlDbType.NVarChar, 50);
			parSettingName.Value = key;
			myCommand.Parameters.Add(parSettingName);
			
			SqlParameter parSettingValue = new SqlParameter("@SettingValue", SqlDbType.NVarChar, 256);
			parSettingValue.Value = value;
			myCommand.Parameters.Add(parSettingValue);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// Gets a specific portal setting
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public override string GetPortalSetting(int portalID, string key)
		{
			// Starts empty, so a missing setting returns an empty string rather than null. If
			// several rows match, the loop keeps the last one read.
			string val = string.Empty;
			string sql = "select SettingName,SettingValue from rb_PortalSettings where portalID =0 and settingName = @settingName";
			SqlParameter[] param = {new SqlParameter("@settingName",key)};

			IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, sql, param);

			while(reader.Read())
			{
				val = reader["SettingValue"].ToString();
			}
			reader.Close();

			return val;
		}

        /// <summary>
        /// Creates de logic module reference, links the reference to a client module, and stores
        /// the reference in the database
        /// </summary>
        /// <param name="GeneralModDefID">Reference ID</param>
        /// <param name="FriendlyName">Module's friendly name (ie. Announcements)</param>
        /// <param name="DesktopSrc">URL to the desktop UI</param>
        /// <param name="MobileSrc">URL to the mobile UI</param>
        /// <param name="AssemblyName">name of the assembly containing the logic</param>
        /// <param name="ClassName">name of the logic class</param>
        /// <param name="Admin">Module is for administration</param>
        /// <param name="Searchable">Module implements ISearchable</param>
        /// <param name="systemID">System where the module belongs</param>
        /// <param name="actionSrcType">indicates where the text for action buttons must be retrieved from</param>
        /// <param name="actionSrc">provides GUID or url for retrieving the text for action buttons</param>
        /// <param name="navigationTarget">indicates whether the breadcrumb link will open in new window</param>
        /// <param name="navigationURL">Link in breadcrumb containing url</param>
        /// <param name="description">description for link button in breadcrumb</param>
        /// <returns>GUID of the new GeneralModDef</returns>
		public override Guid AddGeneralModuleDefinitions(Guid GeneralModDefID, string FriendlyName, string DesktopSrc, string MobileSrc, string AssemblyName, string ClassName, bool Admin, bool Searchable, string systemID, int actionSrcType, string actionSrc, string navigationTarget, string navigationURL, string description, string IsFixed, string URLParam)
		{
			// The general definition is written in one rb_AddGeneralModuleDefinitions call. The
			// fixed parameter sizes cut longer values, for example SystemID to 2 characters and
			// IsFixed to 1.
			string connectionString = GetConnectionString();

			SqlConnection myConnection = new SqlConnection(connectionString);
			SqlCommand myCommand = new SqlCommand("rb_AddGeneralModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			// This parameter keeps the default Input direction. The GUID returned at the end is
			// therefore the caller's own value, converted through its string form, not one
			// generated by the database.
			SqlParameter parGeneralModDefID = new SqlParameter("@GeneralModDefID", SqlDbType.UniqueIdentifier);
			parGeneralModDefID.Value = GeneralModDefID;
			myCommand.Parameters.Add(parGeneralModDefID);

			SqlParameter parFriendlyName = new SqlParameter("@FriendlyName", SqlDbType.NVarChar, 128);
			parFriendlyName.Value = FriendlyName;
			myCommand.Parameters.Add(parFriendlyName);

			SqlParameter parDesktopSrc = new SqlParameter("@DesktopSrc", SqlDbType.NVarChar, 256);
			parDesktopSrc.Value = DesktopSrc;
			myCommand.Parameters.Add(parDesktopSrc);

			SqlParameter parMobileSrc = new SqlParameter("@MobileSrc", SqlDbType.NVarChar, 256);
			parMobileSrc.Value = MobileSrc;
			myCommand.Parameters.Add(parMobileSrc);

			SqlParameter parAssemblyName = new SqlParameter("@AssemblyName", SqlDbType.VarChar, 50);
			parAssemblyName.Value = AssemblyName;
			myCommand.Parameters.Add(parAssemblyName);

			SqlParameter parClassName = new SqlParameter("@ClassName", SqlDbType.NVarChar, 128);
			parClassName.Value = ClassName;
			myCommand.Parameters.Add(parClassName);

			SqlParameter parAdmin = new SqlParameter("@Admin", SqlDbType.Bit);
			parAdmin.Value = Admin;
			myCommand.Parameters.Add(parAdmin);

			SqlParameter parSearchable = new SqlParameter("@Searchable", SqlDbType.Bit);
			parSearchable.Value = Searchable;
			myCommand.Parameters.Add(parSearchable);

			SqlParameter parSystemID = new SqlParameter("@SystemID", SqlDbType.VarChar, 2);
			parSystemID.Value = systemID;
			myCommand.Parameters.Add(parSystemID);
			
			SqlParameter parActionSrcType = new SqlParameter("@ActionSrcType", SqlDbType.SmallInt);
			parActionSrcType.Value = actionSrcType;
			myCommand.Parameters.Add(parActionSrcType);

			SqlParameter parActionSrc = new SqlParameter("@ActionSrc", SqlDbType.VarChar, 256);
			parActionSrc.Value = actionSrc;
			myCommand.Parameters.Add(parActionSrc);

			SqlParameter parNavigationTarget = new SqlParameter("@NavigationTarget", SqlDbType.VarChar, 50);
			parNavigationTarget.Value = navigationTarget;
			myCommand.Parameters.Add(parNavigationTarget);

			SqlParameter parNavigationURL = new SqlParameter("@NavigationURL", SqlDbType.VarChar, 256);
            parNavigationURL.Value = navigationURL;
			myCommand.Parameters.Add(parNavigationURL);

			SqlParameter parDescription = new SqlParameter("@Description", SqlDbType.VarChar, 512);
			parDescription.Value = description;
			myCommand.Parameters.Add(parDescription);

            SqlParameter parIsFixed = new SqlParameter("@IsFixed", SqlDbType.VarChar, 1);
            parIsFixed.Value = IsFixed;
            myCommand.Parameters.Add(parIsFixed);

            SqlParameter parURLParam = new SqlParameter("@URLParam", SqlDbType.VarChar, 256);
            parURLParam.Value = URLParam;
            myCommand.Parameters.Add(parURLParam);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
			return new Guid(parGeneralModDefID.Value.ToString());
		}

		/// <summary>
		/// Adds a new logic module to the database
		/// </summary>
		/// <param name="tabID"></param>
		/// <param name="moduleOrder"></param>
		/// <param name="paneName"></param>
		/// <param name="title"></param>
		/// <param name="moduleDefID"></param>
		/// <param name="cacheTime"></param>
		/// <param name="editRoles"></param>
		/// <param name="viewRoles"></param>
		/// <param name="addRoles"></param>
		/// <param name="deleteRoles"></param>
		/// <param name="propertiesRoles"></param>
		/// <param name="showMobile"></param>
		/// <param name="publishingRoles"></param>
		/// <param name="supportWorkflow"></param>
		/// <param name="showEveryWhere"></param>
		/// <returns>moduleID of the added module</returns>
		public override int AddModule (int tabID, int moduleOrder, string paneName, string title, int moduleDefID, int cacheTime, string editRoles, string viewRoles, string addRoles, string deleteRoles, string PropertiesRoles, bool showMobile, string publishingRoles, bool supportWorkflow, bool showEveryWhere, bool supportCollapsable)
		{
			// Appends a module instance to the current user's module profile rather than inserting
			// a database row. The new ID is one above the largest ModuleID in that profile: 13
			// when 3, 7 and 12 exist, and 1 when there are none. Only tab, definition ID, order,
			// pane, title and the definition GUID are recorded; the role, cache and display
			// arguments are not stored.
			int id = GetMaxModuleID();
			string uid = PortalSettings.CurrentUser.Identity.ID;
			
			XmlDocument doc = new XmlDocument();
			string profile = GetModuleProfile(uid);
			// GetModuleProfile returns an empty string when the user has no row, and LoadXml
			// rejects it with XmlException. CloneModules4Profile must therefore have run for this
			// user first.
			doc.LoadXml(profile);

			XmlNode node = doc.CreateElement("Module");

			XmlAttribute atModuleID = doc.CreateAttribute("ModuleID");
			atModuleID.Value = id.ToString();

			XmlAttribute atTabID = doc.CreateAttribute("TabID");
			atTabID.Value = tabID.ToString();

			XmlAttribute atModuleDefID = doc.CreateAttribute("ModuleDefID"); 
			atModuleDefID.Value = moduleDefID.ToString();

			XmlAttribute atModuleOrder = doc.CreateAttribute("ModuleOrder");
			atModuleOrder.Value = moduleOrder.ToString();

			XmlAttribute atPaneName = doc.CreateAttribute("PaneName");
			atPaneName.Value = paneName;

			XmlAttribute atModuleTitle = doc.CreateAttribute("ModuleTitle");
			atModuleTitle.Value = title;

			XmlAttribute atGeneralModDefID = doc.CreateAttribute("GeneralModDefID");
			// The definition GUID is looked up from moduleDefID in rb_ModuleDefinitions. With no
			// matching row, GetGUIDbyDefId throws FormatException before anything is saved.
			// Guid.ToString writes lowercase digits, the form GetTabIDByModuleGUID searches for.
			atGeneralModDefID.Value = GetGUIDbyDefId(moduleDefID.ToString()).ToString();

			node.Attributes.Append(atModuleID);
			node.Attributes.Append(atTabID);
			node.Attributes.Append(atModuleDefID);
			node.Attributes.Append(atModuleOrder);
			node.Attributes.Append(atPaneName);
			node.Attributes.Append(atModuleTitle);
			node.Attributes.Append(atGeneralModDefID);

			// Every new module gets an empty Settings child, so the setting methods find that node
			// directly.
			XmlNode nSettings = doc.CreateElement("Settings");
			node.AppendChild(nSettings);

			// The path matches only when the document element is named Modules; with any other
			// root it returns null and AppendChild throws.
			XmlNode root = doc.SelectSingleNode("Modules");
			root.AppendChild(node);
			string newProfile = doc.OuterXml;

			// The whole profile string is replaced, not just the new element.
			UpdateModuleProfile(uid, newProfile);

			return id;
		}


        /// <summary>
        /// Adds standard actions that are to be executed as part of standard CRUD operations for a module
        /// </summary>
        /// <param name="moduleGUID">the module</param>
        /// <param name="actionID">the action</param>
        /// <param name="actionName">name of the action</param>
        /// <param name="grade">count of parent nodes in the action hierarchy</param>
        /// <param name="end">1 if the action is a leaf node in the action tree</param>
        /// <param name="parentActionID">ID of parent action</param>
        /// <param name="permID">ID of the permission in app security. Objects in charge of ensuring DB
        /// consistency should also ensure that every moduleGUID/actionName operation has a valid PermID. 
        /// These objects are LogicProvider, which maintains a client cache entry in key GUID_ROLES
        /// using PermID functionallity, and GeneralModuleDefinitions.Dataset, which should also compute PermIDs
        /// and provide server actions to match client requests for ActionIDs in the roles cache. An action
        /// matrix is maintained as part of the fixed data at install time.
        /// </param>
		public override void AddModuleActions(Guid moduleGUID, string actionID, string actionName, int grade, int end, string parentActionID, string permID)
		{
			// Each call opens a connection for a single rb_AddModuleActions execution, so storing
			// a whole action tree costs one round trip per node.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_AddModuleActions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parModuleID = new SqlParameter("@ModuleID", SqlDbType.UniqueIdentifier);
			parModuleID.Value = moduleGUID;
			myCommand.Parameters.Add(parModuleID);
			              
			SqlParameter parActionID = new SqlParameter("@ActionID", SqlDbType.VarChar, 64);
			parActionID.Value = actionID;
			myCommand.Parameters.Add(parActionID);

			SqlParameter parActionName = new SqlParameter("@ActionName", SqlDbType.VarChar, 256);
			parActionName.Value = actionName;
			myCommand.Parameters.Add(parActionName);

			SqlParameter parGrade = new SqlParameter("@Grade", SqlDbType.Int);
			parGrade.Value = grade;
			myCommand.Parameters.Add(parGrade);

			// end is an int sent as Bit: 0 is stored as false and any non-zero value as true.
			SqlParameter parEnd = new SqlParameter("@End", SqlDbType.Bit);
			parEnd.Value = end;
			myCommand.Parameters.Add(parEnd);

			SqlParameter parParentActionID = new SqlParameter("@ParentActionID", SqlDbType.VarChar, 64);
			// A null Value would make SqlClient leave the parameter out of the call. A root action
			// with no parent therefore needs DBNull.Value set explicitly to send SQL NULL.
			if (parentActionID == null) 
				parParentActionID.Value = System.DBNull.Value; 
			else 
				parParentActionID.Value = parentActionID;
			myCommand.Parameters.Add(parParentActionID);

			// The procedure names this parameter @cPermID with room for 200 characters; the
			// default-actions call uses @PermID with 100.
			SqlParameter parPermID = new SqlParameter("@cPermID", SqlDbType.VarChar, 200);
			parPermID.Value = permID;
			myCommand.Parameters.Add(parPermID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

        /// <summary>
        /// Adds default actions that are to be executed as part of standard CRUD operations for a module
        /// </summary>
        /// <param name="moduleGUID">the module</param>
        /// <param name="actionID">the action</param>
        /// <param name="actionName">name of the action</param>
        /// <param name="permID">ID of the permission in app security. Objects in charge of ensuring DB
        /// consistency should also ensure that every moduleGUID/actionName operation has a valid PermID. 
        /// These objects are LogicProvider, which maintains a client cache entry in key GUID_ROLES
        /// using PermID functionallity, and GeneralModuleDefinitions.Dataset, which should also compute PermIDs
        /// and provide server actions to match client requests for ActionIDs in the roles cache. An action
        /// matrix is maintained as part of the fixed data at install time.
        /// </param>
        /// <param name="support"></param>
		public override void AddModuleDefaultActions(Guid moduleGUID, string actionID, string actionName, string permID, int support)
		{
			// Same pattern as AddModuleActions, for the default action set.
			// GetModuleDefinitionAction caches the rb_ModuleDefaultActions lookup, and nothing in
			// this method clears that cache entry.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_AddModuleDefaultActions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parModuleGUID = new SqlParameter("@ModuleGUID", SqlDbType.UniqueIdentifier);
			parModuleGUID.Value = moduleGUID;
			myCommand.Parameters.Add(parModuleGUID);
			              
			SqlParameter parActionID = new SqlParameter("@ActionID", SqlDbType.VarChar, 64);
			parActionID.Value = actionID;
			myCommand.Parameters.Add(parActionID);

			SqlParameter parActionName = new SqlParameter("@ActionName", SqlDbType.VarChar, 256);
			parActionName.Value = actionName;
			myCommand.Parameters.Add(parActionName);

			SqlParameter parPermID = new SqlParameter("@PermID", SqlDbType.VarChar, 100);
			parPermID.Value = permID;
			myCommand.Parameters.Add(parPermID);

			SqlParameter parSupport = new SqlParameter("@Support", SqlDbType.VarChar, 50);
			parSupport.Value = support;
			myCommand.Parameters.Add(parSupport);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// Removes a module from the current user's module profile
		/// </summary>
		/// <param name="moduleID">ModuleID of the instance to delete</param>
		public override void DeleteModule(int moduleID)
		{
			// Removes the module instance from the current user's profile only. Its settings go
			// with it because they are child elements of the Module node.
			string uid = PortalSettings.CurrentUser.Identity.ID;

			XmlDocument doc = new XmlDocument();
			string profile = GetModuleProfile(uid);

			doc.LoadXml(profile);

			XmlNode root = doc.SelectSingleNode("Modules");

			// ModuleID is compared as a number here (no quotes), so an attribute of "05" still
			// matches 5, unlike the quoted string comparisons in UpdateModule. If nothing matches,
			// m is null, RemoveChild throws, and the profile is not written.
			XmlNode m = doc.SelectSingleNode("Modules/Module[@ModuleID=" + moduleID + "]");

			root.RemoveChild(m);

			string newProfile = doc.OuterXml;

			UpdateModuleProfile(uid, newProfile);
		}

		/// <summary>
		/// Removes module actions data in the database
		/// </summary>
		/// <param name="defID"></param>
		public override void DeleteModuleActions(Guid defID)
		{
			// Actions, default actions and the definition itself are removed by three separate
			// methods, each on its own connection with no shared transaction.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_DeleteModuleActions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parModuleID = new SqlParameter("@ModuleID", SqlDbType.UniqueIdentifier);
			parModuleID.Value = defID;
			myCommand.Parameters.Add(parModuleID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// Removes module default actions data in the database
		/// </summary>
		/// <param name="defID"></param>
		public override void DeleteModuleDefaultActions(Guid defID)
		{
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_DeleteModuleDefaultActions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parModuleGUID = new SqlParameter("@ModuleGUID", SqlDbType.UniqueIdentifier);
			parModuleGUID.Value = defID;
			myCommand.Parameters.Add(parModuleGUID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// Removes a logic module from the database
		/// </summary>
		/// <param name="defID">GenralDefID id for the module</param>
		public override void DeleteModuleDefinition(Guid defID)
		{
			// Removes the definition row keyed by GUID. Instances already placed in users' XML
			// profiles keep that GUID, since this method does not touch them.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_DeleteModuleDefinition", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parModuleDefID = new SqlParameter("@ModuleDefID", SqlDbType.UniqueIdentifier);
			parModuleDefID.Value = defID;
			myCommand.Parameters.Add(parModuleDefID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

		}

		/// <summary>
		/// Returns modules available for editing in the portal, including deployed
		/// modules
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns>DataReader containing module's GUID, friendly name, and paths to desktop and mobile UIs</returns>
		public override IDataReader GetCurrentModuleDefinitions(int portalID)
		{
			// The three overloads call the same rb_GetCurrentModuleDefinitions with one, two or
			// three parameters. This works only if the procedure supplies defaults for @Language
			// and @cSystemID.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetCurrentModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;
			SqlParameter parPortalId = new SqlParameter("@PortalID", SqlDbType.Int,4);
			parPortalId.Value = portalID;
			myCommand.Parameters.Add(parPortalId);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;
		}

		/// <summary>
		/// Returns module definitions available in the DB
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="lang">省略模块定义的信息，仅保留GUID和模块名</param>
		/// <returns>DataReader containing module's GUID, friendly name, and paths to desktop and mobile UIs</returns>
		public override IDataReader GetCurrentModuleDefinitions(int portalID, string lang)
		{
			// Adds @Language (up to 10 characters) to the portal filter; reader ownership passes
			// to the caller as in GetPortals.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetCurrentModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalId = new SqlParameter("@PortalID", SqlDbType.Int,4);
			parPortalId.Value = portalID;
			myCommand.Parameters.Add(parPortalId);

			SqlParameter parLang = new SqlParameter("@Language", SqlDbType.NVarChar,10);
			parLang.Value = lang;
			myCommand.Parameters.Add(parLang);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;
		}

		/// <summary>
		/// Returns module definitions available in the DB
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="systemID">仅返回指定子系统的模块</param>
		/// <returns>DataReader containing module's GUID, friendly name, and paths to desktop and mobile UIs</returns>
		public override IDataReader GetCurrentModuleDefinitions(int portalID, string lang, string systemID)
		{
			// Adds @cSystemID to the language and portal filters, narrowing the result to one
			// sub-system.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());

			SqlCommand myCommand = new SqlCommand("rb_GetCurrentModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalId = new SqlParameter("@PortalID", SqlDbType.Int,4);
			parPortalId.Value = portalID;
			myCommand.Parameters.Add(parPortalId);

			SqlParameter parLang = new SqlParameter("@Language", SqlDbType.NVarChar,10);
			parLang.Value = lang;
			myCommand.Parameters.Add(parLang);

			SqlParameter parSysID = new SqlParameter("@cSystemID", SqlDbType.NVarChar, 50);
			parSysID.Value = systemID;
			myCommand.Parameters.Add(parSysID);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;
		}

		public override IDataReader GetDeploiedModule(string moduleGUID)
		{
			// Takes the module GUID as text (VarChar 64) rather than UniqueIdentifier, so the
			// string is sent exactly as given.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("sp_wj_CheckModuleDeploy", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parModuleDefID = new SqlParameter("@moduleDefID", SqlDbType.VarChar, 64);
			parModuleDefID.Value = moduleGUID;
			myCommand.Parameters.Add(parModuleDefID);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;
		}

		/// <summary>
		/// 根据中文模块名, 获取模块GUID
		/// </summary>
		/// <param name="moduleName"></param>
		/// <returns>GUID of the module</returns>
		public override Guid GetGeneralModuleDefinitionByName(string moduleName)
		{
			// Looks up the GUID by friendly name through an output parameter. With no match the
			// output comes back as DBNull, whose text is empty, so the else branch logs and throws
			// ArgumentException. Text that is not a GUID is logged and rethrown with its original
			// stack.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetGeneralModuleDefinitionByName", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parFriendlyName = new SqlParameter("@friendlyName", SqlDbType.NVarChar, 128);
			parFriendlyName.Value = moduleName;
			myCommand.Parameters.Add(parFriendlyName);

			SqlParameter parModuleID = new SqlParameter("@ModuleID", SqlDbType.UniqueIdentifier);
			parModuleID.Direction = ParameterDirection.Output;
			myCommand.Parameters.Add(parModuleID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

			if (parModuleID.Value != null && parModuleID.Value.ToString().Length > 0)
			{
				try 
				{
					return new Guid(parModuleID.Value.ToString());
				}
				catch (Exception e)
				{
					LogProvider.Instance().Log(LogLevel.Error, "'" + parModuleID.Value.ToString() + "' seems not a valid GUID.", e);
					throw;
				}
			}
			else
			{
				LogProvider.Instance().Log(LogLevel.Error, "Null GUID!.");
				throw new ArgumentException("Invalid GUID", "GUID");
			}
		
		}


        /// <summary>
        /// Returns detailled information about a module
        /// </summary>
        /// <param name="moduleId">ID of the module</param>
        /// <returns></returns>
        public override IDataReader GetModuleDefinitionByID(int moduleId)
        {
            // Despite the int argument, this maps a placed module instance to its definition. The
            // ModuleID is resolved to a GUID through the current user's module profile, then the
            // general definition row is selected. An ID absent from the profile throws before any
            // query runs.
            Guid moduleGuid = GetModuleGUIDByModuleID(moduleId.ToString());
            string strSQL = "select * from rb_GeneralModuleDefinitions where GeneralModDefID=@GeneralModDefID";
            SqlParameter[] param =
                          {
                              new SqlParameter("@GeneralModDefID", moduleGuid)
                          };
            return SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);
        }

 		public override int GetModuleDefinitionByGuid(int portalID, Guid guid)
		{
			// Resolves a definition GUID plus portal to the portal's int definition ID through an
			// output parameter. If the procedure finds nothing, the output is DBNull and the cast
			// in the return throws InvalidCastException. CreatePortal relies on this after
			// enabling each definition.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetModuleDefinitionByGuid", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parGeneralModDefID = new SqlParameter("@guid", SqlDbType.UniqueIdentifier);
			parGeneralModDefID.Value = guid;
			myCommand.Parameters.Add(parGeneralModDefID);

			SqlParameter parPortalId = new SqlParameter("@portalID", SqlDbType.Int, 4);
			parPortalId.Value = portalID;
			myCommand.Parameters.Add(parPortalId);

			SqlParameter parModuleId = new SqlParameter("@ModuleID", SqlDbType.Int, 4);
			parModuleId.Direction = ParameterDirection.Output;
			myCommand.Parameters.Add(parModuleId);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

			return (int)parModuleId.Value;
		}

        /// <summary>
        /// Returns definitions of modules linked to the portal and instanced by the specified module name
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="portalID"></param>
        /// <returns></returns>
        public override int GetModuleDefinitionByName(int portalID, string moduleName)
        {
            // Same output-parameter pattern as GetModuleDefinitionByGuid, keyed by friendly name
            // instead of GUID; a name with no match makes the final cast throw.
            SqlConnection myConnection = new SqlConnection(GetConnectionString());
            SqlCommand myCommand = new SqlCommand("rb_GetModuleDefinitionByName", myConnection);
            myCommand.CommandType = CommandType.StoredProcedure;

            SqlParameter parFriendlyName = new SqlParameter("@friendlyName", SqlDbType.NVarChar, 128);
            parFriendlyName.Value = moduleName;
            myCommand.Parameters.Add(parFriendlyName);

            SqlParameter parPortalId = new SqlParameter("@portalID", SqlDbType.Int, 4);
            parPortalId.Value = portalID;
            myCommand.Parameters.Add(parPortalId);

			SqlParameter parModuleId = new SqlParameter("@ModuleID", SqlDbType.Int, 4);
			parModuleId.Direction = ParameterDirection.Output;
			myCommand.Parameters.Add(parModuleId);

            myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

			return (int)parModuleId.Value;
        }

		/// <summary>
		/// Reader with all available module definitions
		/// </summary>
		/// <returns></returns>
		public override IDataReader GetModuleDefinitions()
		{
			// Reader over all module definitions; the caller closes it and so releases the
			// connection.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			
		}

        /// <summary>
        /// Gets the altID of a module given its id
        /// </summary>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        public override Guid GetModuleGuid(int moduleID)
        {
            // Reads the definition GUID for a module ID from the database. GetModuleGUIDByModuleID
            // answers the same kind of question from the user's XML profile, where modules added
            // by AddModule exist only.
            SqlConnection myConnection = new SqlConnection(GetConnectionString());
            SqlCommand myCommand = new SqlCommand("sp_wj_GetModuleGUIDbyModuleID", myConnection);
            myCommand.CommandType = CommandType.StoredProcedure;

            SqlParameter parModuleId = new SqlParameter("@ModuleID", SqlDbType.Int, 4);
            parModuleId.Value = moduleID;
            myCommand.Parameters.Add(parModuleId);

            myConnection.Open();
            IDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

            // empty guid
            Guid gGuid = Guid.Empty;
            // No row leaves Guid.Empty as the result. A first column that is NULL or not a
            // uniqueidentifier makes GetGuid throw, and the finally block still closes the reader
            // and the connection.
            try
            {
                // get the guid for the module
                if (result.Read())
                    gGuid = result.GetGuid(0);
            }
            finally
            {
                result.Close();
                myConnection.Close();
            }

            return gGuid;
        }

        /// <summary>
        /// Gets the list of portals where the module is in use
        /// </summary>
        /// <param name="defID"></param>
        /// <returns></returns>
        public override IDataReader GetModuleInUse(Guid defID)
        {
            // Reader over the portals where the definition is in use; the caller closes it.
            SqlConnection myConnection = new SqlConnection(GetConnectionString());
            SqlCommand myCommand = new SqlCommand("rb_GetModuleInUse", myConnection);
            myCommand.CommandType = CommandType.StoredProcedure;

            SqlParameter parModuleId = new SqlParameter("@ModuleID", SqlDbType.UniqueIdentifier);
            parModuleId.Value = defID;
            myCommand.Parameters.Add(parModuleId);

            myConnection.Open();
            SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
            return result;
        }

		/// <summary>
		/// Available modules for all installed portals
		/// </summary>
		/// <returns></returns>
		public override DataTable GetModulesAllPortals()
		{
			// Fill opens and closes the connection itself, so no explicit Open is needed here.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());

			SqlDataAdapter myCommand = new SqlDataAdapter("rb_GetModulesAllPortals", myConnection);
			myCommand.SelectCommand.CommandType = CommandType.StoredProcedure;

			DataTable result = new DataTable();
			myCommand.Fill(result);

			// Only the first row whose second column holds the marker text "NO_MODULE" gets the
			// localized label; the break ends the scan there. The check uses column position 1, so
			// the procedure must keep that column second.
			foreach(DataRow row in result.Rows)
			{
				if (row[1].ToString() == "NO_MODULE")
				{
					row[1] = Localize.GetString("NO_MODULE");
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns available modules instances deployed in a particular
		/// portal, give the module name. The search is performed by
		/// comparing portalID and the given moduleName in the rb_ModuleDefinitions table.
		/// </summary>
		/// <param name="moduleName"></param>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetModulesByName(string moduleName, int portalID)
		{
			// Finds instances by definition name within one portal; reader ownership passes to the
			// caller.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetModulesByName", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parFriendlyName = new SqlParameter("@moduleName", SqlDbType.NVarChar, 128);
			parFriendlyName.Value = moduleName;
			myCommand.Parameters.Add(parFriendlyName);

			SqlParameter parPortalId = new SqlParameter("@PortalID", SqlDbType.Int,4);
			parPortalId.Value = portalID;
			myCommand.Parameters.Add(parPortalId);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			

		}

		/// <summary>
		/// Available modules for a single portal
		/// </summary>
		/// <param name="PortalID"></param>
		/// <returns></returns>
		public override DataTable GetModulesSinglePortal(int PortalID)
		{
			// Same as GetModulesAllPortals, limited to one portal through @PortalID.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());

			SqlDataAdapter myCommand = new SqlDataAdapter("rb_GetModulesSinglePortal", myConnection);
			myCommand.SelectCommand.CommandType = CommandType.StoredProcedure;
			SqlParameter parPortalId = new SqlParameter("@PortalID", SqlDbType.Int);
			parPortalId.Value = PortalID;
			myCommand.SelectCommand.Parameters.Add(parPortalId);

			DataTable result = new DataTable();
			myCommand.Fill(result);
			
			// As in GetModulesAllPortals, only the first marker row is localized.
			foreach(DataRow row in result.Rows)
			{
				if (row[1].ToString() == "NO_MODULE")
				{
					row[1] = Localize.GetString("NO_MODULE");
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// reader with available information about a specific module
		/// </summary>
		/// <param name="GeneralModDefID"></param>
		/// <returns></returns>
		public override IDataReader GetSingleModuleDefinition(Guid GeneralModDefID)
		{
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetSingleModuleDefinition", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parGeneralModDefID = new SqlParameter("@GeneralModDefID", SqlDbType.UniqueIdentifier);
			parGeneralModDefID.Value = GeneralModDefID;
			myCommand.Parameters.Add(parGeneralModDefID);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			
		}

		/// <summary>
		/// Gets the altID for all modules that belong to a specific solution
		/// </summary>
		/// <param name="solutionID">ID of the solution</param>
		/// <returns></returns>
		public override IDataReader GetSolutionModuleDefinitions(int solutionID)
		{
			// Returns the definitions tied to a solution. CreatePortal reads the GeneralModDefID
			// column of each row, so the procedure must keep that column name.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetSolutionModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parSolutionID = new SqlParameter("@SolutionID", SqlDbType.Int,4);
			parSolutionID.Value = solutionID;
			myCommand.Parameters.Add(parSolutionID);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;
		}

		/// <summary>
		/// List of all possible portal solutions
		/// </summary>
		/// <returns></returns>
		public override IDataReader GetSolutions()
		{
			// Reader over all solutions; the caller closes it.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetSolutions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			
		}


		/// <summary>
		/// Update general module definition in the database (mainly used for import durings signup)
		/// </summary>
		/// <param name="GeneralModDefID"></param>
		/// <param name="FriendlyName"></param>
		/// <param name="DesktopSrc"></param>
		/// <param name="MobileSrc"></param>
		/// <param name="AssemblyName"></param>
		/// <param name="ClassName"></param>
		/// <param name="Admin"></param>
		/// <param name="Searchable"></param>
		/// <param name="systemID"></param>
		/// <param name="actionSrcType"></param>
		/// <param name="actionSrc"></param>
		/// <param name="navigationTarget"></param>
		/// <param name="navigationURL"></param>
		/// <param name="description"></param>
		public override void UpdateGeneralModuleDefinitions(Guid GeneralModDefID, string FriendlyName, string DesktopSrc, string MobileSrc, string AssemblyName, string ClassName, bool Admin, bool Searchable, string systemID, int actionSrcType, string actionSrc, string navigationTarget, string navigationURL, string description, string IsFixed)
		{
			// Mirrors AddGeneralModuleDefinitions with the same types and sizes but without
			// URLParam, which this method therefore never sends.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_UpdateGeneralModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parGeneralModDefID = new SqlParameter("@GeneralModDefID", SqlDbType.UniqueIdentifier);
			parGeneralModDefID.Value = GeneralModDefID;
			myCommand.Parameters.Add(parGeneralModDefID);

			SqlParameter parFriendlyName = new SqlParameter("@FriendlyName", SqlDbType.NVarChar, 128);
			parFriendlyName.Value = FriendlyName;
			myCommand.Parameters.Add(parFriendlyName);

			SqlParameter parDesktopSrc = new SqlParameter("@DesktopSrc", SqlDbType.NVarChar, 256);
			parDesktopSrc.Value = DesktopSrc;
			myCommand.Parameters.Add(parDesktopSrc);

			SqlParameter parMobileSrc = new SqlParameter("@MobileSrc", SqlDbType.NVarChar, 256);
			parMobileSrc.Value = MobileSrc;
			myCommand.Parameters.Add(parMobileSrc);

			SqlParameter parAssemblyName = new SqlParameter("@AssemblyName", SqlDbType.VarChar, 50);
			parAssemblyName.Value = AssemblyName;
			myCommand.Parameters.Add(parAssemblyName);

			SqlParameter parClassName = new SqlParameter("@ClassName", SqlDbType.NVarChar, 128);
			parClassName.Value = ClassName;
			myCommand.Parameters.Add(parClassName);

			SqlParameter parAdmin = new SqlParameter("@Admin", SqlDbType.Bit);
			parAdmin.Value = Admin;
			myCommand.Parameters.Add(parAdmin);

			SqlParameter parSearchable = new SqlParameter("@Searchable", SqlDbType.Bit);
			parSearchable.Value = Searchable;
			myCommand.Parameters.Add(parSearchable);

			SqlParameter parSystemID = new SqlParameter("@SystemID", SqlDbType.VarChar, 2);
			parSystemID.Value = systemID;
			myCommand.Parameters.Add(parSystemID);

			SqlParameter parActionSrcType = new SqlParameter("@ActionSrcType", SqlDbType.SmallInt);
			parActionSrcType.Value = actionSrcType;
			myCommand.Parameters.Add(parActionSrcType);

			SqlParameter parActionSrc = new SqlParameter("@ActionSrc", SqlDbType.VarChar, 256);
			parActionSrc.Value = actionSrc;
			myCommand.Parameters.Add(parActionSrc);

			SqlParameter parNavigationTarget = new SqlParameter("@NavigationTarget", SqlDbType.VarChar, 50);
			parNavigationTarget.Value = navigationTarget;
			myCommand.Parameters.Add(parNavigationTarget);

			SqlParameter parNavigationURL = new SqlParameter("@NavigationURL", SqlDbType.VarChar, 256);
			parNavigationURL.Value = navigationURL;
			myCommand.Parameters.Add(parNavigationURL);

			SqlParameter parDescription= new SqlParameter("@Description", SqlDbType.VarChar, 512);
			parDescription.Value = description;
			myCommand.Parameters.Add(parDescription);

            SqlParameter parIsFixed = new SqlParameter("@IsFixed", SqlDbType.VarChar, 1);
            parIsFixed.Value = IsFixed;
            myCommand.Parameters.Add(parIsFixed);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

		}

		/// <summary>
		/// Updates module settings in the database
		/// </summary>
		/// <param name="tabID"></param>
		/// <param name="moduleID"></param>
		/// <param name="moduleOrder"></param>
		/// <param name="paneName"></param>
		/// <param name="title"></param>
		/// <param name="cacheTime"></param>
		/// <param name="editRoles"></param>
		/// <param name="viewRoles"></param>
		/// <param name="addRoles"></param>
		/// <param name="deleteRoles"></param>
		/// <param name="PropertiesRoles"></param>
		/// <param name="moveModuleRoles"></param>
		/// <param name="deleteModuleRoles"></param>
		/// <param name="showMobile"></param>
		/// <param name="publishingRoles"></param>
		/// <param name="supportWorkflow"></param>
		/// <param name="ApprovalRoles"></param>
		/// <param name="showEveryWhere"></param>
		/// <returns></returns>
		public override int UpdateModule(int tabID, int moduleID, int moduleOrder, string paneName, string title, int cacheTime, string editRoles, string viewRoles, string addRoles, string deleteRoles, string PropertiesRoles, string moveModuleRoles, string deleteModuleRoles, bool showMobile, string publishingRoles, bool supportWorkflow, string ApprovalRoles, bool showEveryWhere, bool supportCollapsable)
		{
			// Edits the module instance inside the current user's profile. Only TabID,
			// ModuleOrder, PaneName and ModuleTitle change; the role, cache and display arguments
			// are not stored. It returns the same moduleID it was given.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			
			string profile = GetModuleProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);
			
			// ModuleID is compared as a quoted string here, so "5" matches but "05" does not. An
			// unknown ID leaves node null and the next line throws NullReferenceException before
			// anything is saved; a missing attribute fails the same way through GetNamedItem.
			XmlNode node = doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + moduleID + "\"]");

			node.Attributes.GetNamedItem("TabID").Value = tabID.ToString();
			
			node.Attributes.GetNamedItem("ModuleOrder").Value = moduleOrder.ToString();

			node.Attributes.GetNamedItem("PaneName").Value = paneName;

			node.Attributes.GetNamedItem("ModuleTitle").Value = title;
			
			string newProfile = doc.OuterXml;

			UpdateModuleProfile(uid, newProfile);

			return moduleID;
		}



		/// <summary>
		/// Flag updates for a single or all modules of list of existing global modules for a portal.
		/// </summary>
		/// <param name="GeneralModDefID"></param>
		/// <param name="portalID"></param>
		/// <param name="ischecked"></param>
		public override void UpdateModuleDefinitions(Guid GeneralModDefID, int portalID, bool ischecked)
		{
			// Turns a general definition on or off for one portal. CreatePortal passes true for
			// each definition it needs before looking up the portal-specific ID.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_UpdateModuleDefinitions", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parGeneralModDefID = new SqlParameter("@GeneralModDefID", SqlDbType.UniqueIdentifier);
			parGeneralModDefID.Value = GeneralModDefID;
			myCommand.Parameters.Add(parGeneralModDefID);

			SqlParameter parPortalId = new SqlParameter("@PortalID", SqlDbType.Int,4);
			parPortalId.Value = portalID;
			myCommand.Parameters.Add(parPortalId);

			SqlParameter parIsChecked = new SqlParameter("@ischecked", SqlDbType.Bit);
			parIsChecked.Value = ischecked;
			myCommand.Parameters.Add(parIsChecked);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// 修改模块的显示窗格和窗格内的显示位置
		/// </summary>
		/// <param name="ModuleID">模块ID</param>
		/// <param name="ModuleOrder">模块显示顺序</param>
		/// <param name="pane">模块显示窗格名称</param>
		/// <returns></returns>
		public override void UpdateModuleOrder(int ModuleID, int ModuleOrder, string pane)
		{
			// Moves a module to another pane and position in the current user's profile. As with
			// UpdateModule, an unknown ID throws before the profile is written.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetModuleProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);
			
			XmlNode node = doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + ModuleID + "\"]");
			node.Attributes.GetNamedItem("ModuleOrder").Value = ModuleOrder.ToString();
			node.Attributes.GetNamedItem("PaneName").Value = pane;
			
			string newProfile = doc.OuterXml;

			UpdateModuleProfile(uid, newProfile);
		}

		/// <summary>
		/// Returns the profile as an in-memory document with a Settings node guaranteed under the
		/// given module. Nothing is saved here, so the caller must write the document back.
		/// </summary>
		private XmlDocument CreateModuleSettings(int moduleID)
		{
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetModuleProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			// Looks for the module's Settings child; when it is absent, one is created in memory
			// so the setting path used by callers always has a parent.
			XmlNode node = doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + moduleID + "\"]/Settings");
			if (node == null)
			{
				XmlNode settings = doc.CreateElement("Settings");
				// The Module node itself must exist; an unknown moduleID leaves module null and
				// AppendChild throws.
				XmlNode module = doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + moduleID + "\"]");

				module.AppendChild(settings);
			}

			return doc;
		}

		/// <summary>
		/// Inserts or updates a module setting for a specific module
		/// </summary>
		/// <param name="moduleID"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public override void UpdateModuleSetting(int moduleID, string key, string value)
		{
			// Inserts or updates one key under the module's Settings. An existing Setting with
			// that key gets its value replaced; otherwise a new Setting with key and value
			// attributes is appended. For example, key "height" set to "200" and then "300" leaves
			// one element holding "300".
			string uid = PortalSettings.CurrentUser.Identity.ID;

			XmlDocument doc = CreateModuleSettings(moduleID);
			
			// The key lookup is an exact, case-sensitive attribute comparison, so "Height" and
			// "height" are separate settings.
			XmlNode node = doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + moduleID + "\"]/Settings/Setting[@key=\"" + key + "\"]");
			if (node != null)
			{
				node.Attributes.GetNamedItem("value").Value = value;
			}
			else
			{
				XmlNode n = doc.CreateElement("Setting");
					
				XmlAttribute atKey = doc.CreateAttribute("key");
				atKey.Value = key;

				XmlAttribute atValue = doc.CreateAttribute("value");
				atValue.Value = value;

				n.Attributes.Append(atKey);
				n.Attributes.Append(atValue);

				doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + moduleID + "\"]/Settings").AppendChild(n);
			}

			// The document came from CreateModuleSettings, so a Settings node created there is
			// saved in this same write.
			string newProfile = doc.OuterXml;

			UpdateModuleProfile(uid, newProfile);
		}
		#region 与index.aspx页面对应的Provider内容

		/// <summary>
		/// Adds a new logic module to the database and flag for display (if set to true)
		/// </summary>
		/// <param name="tabID"></param>
		/// <param name="moduleOrder"></param>
		/// <param name="paneName"></param>
		/// <param name="title"></param>
		/// <param name="moduleDefID">ModuleDefID from GeneralModuleDefinitions</param>
		/// <param name="cacheTime"></param>
		/// <param name="editRoles"></param>
		/// <param name="viewRoles"></param>
		/// <param name="addRoles"></param>
		/// <param name="deleteRoles"></param>
		/// <param name="PropertiesRoles"></param>
		/// <param name="showMobile"></param>
		/// <param name="publishingRoles"></param>
		/// <param name="supportWorkflow"></param>
		/// <param name="showEveryWhere"></param>
		/// <param name="isCostom"></param>
		/// <returns></returns>
		public override int AddModule (int tabID, int moduleOrder, string paneName, string title, int moduleDefID, int cacheTime, string editRoles, string viewRoles, string addRoles, string deleteRoles, string PropertiesRoles, bool showMobile, string publishingRoles, bool supportWorkflow, bool showEveryWhere, bool supportCollapsable, bool isCostom)
		{

			return 0;
		}

		/// <summary>
		/// 获取最大模块ID
		/// </summary>
		/// <param name="doc">当前用户Modules配置节</param>
		/// <returns>最大模块ID加1</returns>
		private int GetMaxModuleIDFromXmlDoc(XmlDocument doc)
		{
			// Scans every ModuleID attribute and returns the largest plus one: IDs 4, 10 and 7
			// give 11, and an empty Modules root gives 1. int.Parse throws FormatException on a
			// non-numeric ID, including the text "NULL" that GetField writes for a NULL column.
			XmlNodeList list = doc.SelectNodes("/Modules/Module/@ModuleID");
			int max = 0;
			foreach (XmlNode node in list)
			{
				string id = node.Value;
				if (max <= int.Parse(id))
				{
					max = int.Parse(id);
				}
			}

			return max + 1;
		}

		/// <summary>
		/// 获取最大TabID
		/// </summary>
		/// <param name="doc">当前用户Tabs配置节</param>
		/// <returns>最大TabID加1</returns>
		private int GetMaxTabIDFromXmlDoc(XmlDocument doc)
		{
			// Same rule for tabs: the largest TabID plus one, or 1 with no tabs. New tab IDs are
			// therefore unique only within this user's profile.
			XmlNodeList list = doc.SelectNodes("/Tabs/Tab/@TabID");
			int max = 0;
			foreach (XmlNode node in list)
			{
				string id = node.Value;
				if (max <= int.Parse(id))
				{
					max = int.Parse(id);
				}
			}

			return max + 1;
		}

		/// <summary>
		/// Returns the given tab ID unchanged
		/// </summary>
		/// <param name="tabID"></param>
		/// <returns>TabID</returns>
		public override int AddFixTab(int tabID)
		{
			return tabID;
		}

		/// <summary>
		/// Adds a new tab with runtime (runtime=non-persistent) permissions
		/// </summary>
		/// <param name="portalID">the portal to be extended</param>
		/// <param name="tabName">tab display name</param>
		/// <param name="tabOrder">position in the tab structure</param>
		/// <returns>TabID of the new participant</returns>
		public override int AddTab(int portalID, string tabName, int tabOrder)
		{
			// Passes the role string "Everyone;" to the four-argument overload.
			return AddTab(portalID, tabName, "Everyone;", tabOrder);
		}

		/// <summary>
		/// Adds a new tab with fine-grained user editable runtime (runtime=non-persistent) permissions
		/// </summary>
		/// <param name="portalID">the portal to be extended</param>
		/// <param name="tabName">tab display name</param>
		/// <param name="tabOrder">position in the tab structure</param>
		/// <returns>TabID of the new participant</returns>
		public override int AddTab(int portalID, string tabName, string Roles, int tabOrder)
		{
			// Adds a top-level Tab element to the current user's tab profile and returns its new
			// ID, the largest existing TabID plus one. The Roles argument is not written to the
			// element.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			int id = GetMaxTabIDFromXmlDoc(doc);

			XmlNode node = doc.CreateElement("Tab");

			XmlAttribute atTabID = doc.CreateAttribute("TabID");
			atTabID.Value = id.ToString();

			XmlAttribute atPortalID = doc.CreateAttribute("PortalID");
			atPortalID.Value = portalID.ToString();

			XmlAttribute atTabName = doc.CreateAttribute("TabName"); 
			atTabName.Value = tabName;

			XmlAttribute atParentTabID = doc.CreateAttribute("ParentTabID"); 
			// ParentTabID and TabLayout get the text "NULL". That is the same marker GetField
			// writes when the clone methods copy NULL columns, so new tabs look like top-level
			// cloned tabs.
			atParentTabID.Value = "NULL";

			XmlAttribute atTabOrder = doc.CreateAttribute("TabOrder");
			atTabOrder.Value = tabOrder.ToString();

			XmlAttribute atMobileTabName = doc.CreateAttribute("MobileTabName");
			atMobileTabName.Value = "";

			XmlAttribute atShowMobile = doc.CreateAttribute("ShowMobile");
			// ShowMobile and IsDeploy use "False" and "True", the spelling bool.ToString produces
			// and UpdateTab writes.
			atShowMobile.Value = "False";

			XmlAttribute atTabLayout = doc.CreateAttribute("TabLayout");
			atTabLayout.Value = "NULL";

			XmlAttribute atIsDeploy = doc.CreateAttribute("IsDeploy");
			atIsDeploy.Value = "True";

			XmlAttribute atSysID = doc.CreateAttribute("SystemID");
			// SystemID is fixed to "DP" for every tab made here; GetAllTab and GetTabsParent group
			// or filter by this attribute.
			atSysID.Value = "DP";


			node.Attributes.Append(atTabID);
			node.Attributes.Append(atParentTabID);
			node.Attributes.Append(atTabOrder);
			node.Attributes.Append(atPortalID);
			node.Attributes.Append(atTabName);
			node.Attributes.Append(atMobileTabName);
			node.Attributes.Append(atShowMobile);
			node.Attributes.Append(atTabLayout);
			node.Attributes.Append(atIsDeploy);
			node.Attributes.Append(atSysID);

			XmlNode root = doc.SelectSingleNode("Tabs");
			root.AppendChild(node);

			string newProfile = doc.OuterXml;

			// Saving replaces the user's whole tab profile string.
			UpdateTabProfile(uid, newProfile);

			return id;
		}

		/// <summary>
		/// 改变标签是否发布
		/// </summary>
		/// <param name="tabID"></param>
		/// <param name="IsDeploy"></param>
		/// <returns></returns>
		public override void ChangeIsDeploy(int tabID, bool IsDeploy)
		{
			return;
		}

		public override bool CheckIsDeploy(int tabID)
		{
			return true;
		}

		public override void ClearCurrentTabCache()
		{

		}

		/// <summary>
		/// 删除高级集成的系统集成节点
		/// </summary>
		/// <param name="sysID">系统</param>
		/// <returns></returns>
		public override void ClearSysTopTabRelation(string sysID)
		{
			return;
		}

		public override void ClearTab()
		{

		}

		/// <summary>
		/// Deletes a runtime editable tab from the tree of permissions
		/// </summary>
		/// <param name="tabID">TabID to be deleted</param>
		public override void DeleteFixTab(int tabID)
		{
			return;
		}

		/// <summary>
		/// Deletes a runtime modifyable tab
		/// </summary>
		/// <param name="tabID"></param>
		public override void DeleteTab(int tabID, RightsProvider rm)
		{
			// Removes a tab and then every module placed on it, as two separate profile writes.
			// The tab profile is saved before the module profile is read, so if the module step
			// fails the tab is already gone while its modules remain.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			// An unknown tabID leaves ndel null, so RemoveChild throws and nothing is saved.
			XmlNode ndel = doc.SelectSingleNode("Tabs/Tab[@TabID=\"" + tabID + "\"]");
			XmlNode nRoot = doc.SelectSingleNode("Tabs");
			nRoot.RemoveChild(ndel);

			string newProfile = doc.OuterXml;

			UpdateTabProfile(uid, newProfile);

			profile = GetModuleProfile(uid);
			// LoadXml replaces the document's whole content, which lets the same XmlDocument
			// object be reused for the module profile.
			doc.LoadXml(profile);
			
			// Single quotes here and double quotes elsewhere mean the same in XPath; both compare
			// TabID as a string.
			XmlNodeList nodes = doc.SelectNodes("/Modules/Module[@TabID='" + tabID + "']");
			XmlNode root = doc.SelectSingleNode("Modules");

			foreach (XmlNode node in nodes)
			{
				root.RemoveChild(node);
			}
			
			string newModuleProfile = doc.OuterXml;
            UpdateModuleProfile(uid, newModuleProfile);
            
            Helpers.Bridge.RemoveProfileCache();
							   
		}

		private int GetMaxModuleID()
		{
			// Loads the current user's module profile only to compute the next ID; AddModule loads
			// it again for the edit.
			string uid = PortalSettings.CurrentUser.Identity.ID;

			string profile = GetModuleProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			return GetMaxModuleIDFromXmlDoc(doc);			
		}

		/// <summary>
		/// returns MAX TabID from the current permissions tree
		/// </summary>
		/// <returns></returns>
		public override int GetMaxTabID()
		{
			// Public counterpart for tabs: the next free TabID in the current user's profile, that
			// is, the largest plus one.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);
            
			return GetMaxTabIDFromXmlDoc(doc);
		}
		#endregion

		#region IUPortal1.0使用的Provider函数

		/// <summary>
		/// 获取指定页面的模块信息
		/// </summary>
		/// <param name="TabID">页面ID</param>
		/// <returns>模块信息</returns>
		public override IDataReader GetModuleByTabID(int TabID)
		{
			return null;
		}

		/// <summary>
		/// 获取需要要映射到OA系统的用户名
		/// </summary>
		/// <returns>ArrayList</returns>
		public override ArrayList GetNeedMapAccountForOA()
		{
			// Copies the relation list for "OA" into an ArrayList. The call goes through
			// DataProvider.Instance(), so the configured provider answers; when that provider is
			// this class, the fixed list from GetSysTopTabRelation comes back. A first element of
			// "" means an empty result, and a zero-length array throws IndexOutOfRangeException at
			// the index.
			string[] sysTopTabID = DataProvider.Instance().GetSysTopTabRelation("OA");
			ArrayList ArrayListSysTopTabID = new ArrayList();

			if(sysTopTabID[0] != "")
			{
				for(int i=0; i<=sysTopTabID.Length-1 ;i++)
					ArrayListSysTopTabID.Add(sysTopTabID[i]);
			}

			return ArrayListSysTopTabID;
		}

		/// <summary>
		/// 获取预定义页面
		/// </summary>
		/// <param name="portalID">portalid</param>
		/// <returns></returns>
		public override IDataReader GetPerdefineTab(int portalID)
		{
			return null;
		}
      

		/// <summary>
		/// 获取单页内容
		/// </summary>
		/// <param name="tabID">页面ID</param>
		/// <returns></returns>
		public override XmlNode GetSingleTab(int tabID)
		{
			// Returns the matching Tab element, or null when the ID is not present. The node
			// belongs to a document built for this call, so changing it does not alter the stored
			// profile.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			XmlNode node = doc.SelectSingleNode("Tabs/Tab[@TabID=\"" + tabID + "\"]");

			return node;
		}

		/// <summary>
		/// 获取Tabs中的语言包
		/// </summary>
		/// <param name="tabid"></param>
		/// <param name="langlist"></param>
		/// <returns></returns>
		public override System.Collections.Hashtable GetSingleTabLangs(string tabid, string langlist)
		{
			return null;
		}

		private NameValueCollection GetAllTab()
		{
			// Builds a map from each tab's SystemID to its TabID out of the current user's tab
			// profile and caches it. NameValueCollection keeps repeated keys together, so tabs 5
			// and 8 that both have SystemID "DP" read back as "5,8" through navc["DP"]. A tab
			// without a SystemID attribute makes GetNamedItem return null and throws.
			string key = U8Portal.Caching.CacheKeyManager.BuildCacheKey("AllTab");
			NameValueCollection navc = new NameValueCollection();
			if(!CurrentCache.Exists(key))
			{
				string uid = PortalSettings.CurrentUser.Identity.ID;
				string profile = GetTabProfile(uid);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(profile);

				XmlNodeList nodes = doc.SelectNodes("/Tabs/Tab");

				foreach (XmlNode node in nodes)
				{
					navc.Add(node.Attributes.GetNamedItem("SystemID").Value, node.Attributes.GetNamedItem("TabID").Value);
				}
			
				CurrentCache.Insert(key, navc);
			}
			else
			{
				navc = (NameValueCollection)CurrentCache.GetCache(key);
			}

			return navc;
		}

		/// <summary>
		/// 获取顶级节点ID
		/// </summary>
		/// <returns></returns>
		public override string[] GetSysTopTabRelation(string sysID)
		{
			// Returns the same literal list of tab IDs, as strings, for every sysID, in a new
			// array on each call.
			string [] s ={"3598","3600","3602","3605","3606","3607","3608","3610","3613","3617","3620","3622","3623","3624","3626","3627","3628", "3603", "3599", "3601", "3614", "3621", "3609", "3612", "3615", "3616", "3618", "3619", "3625"};
			return s;
		}

		/// <summary>
		/// 获取TabCrumbs
		/// </summary>
		/// <param name="tabID">TabID</param>
		/// <returns>XmlDocument</returns>
		public override XmlDocument GetTabCrumbs(int tabID)
		{
			// Fetches the breadcrumb trail as XML text through an output parameter; longer text is
			// cut to the parameter's 4000 characters. A DBNull output reads as an empty string,
			// which LoadXml rejects.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_GetTabCrumbs", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;
	
			SqlParameter parTabID = new SqlParameter("@TabID", SqlDbType.Int);
			parTabID.Value = tabID;
			myCommand.Parameters.Add(parTabID);

			SqlParameter parTabCrumbs = new SqlParameter("@CrumbsXML", SqlDbType.NVarChar,4000);
			parTabCrumbs.Direction = ParameterDirection.Output;
			myCommand.Parameters.Add(parTabCrumbs);
		
			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

			XmlDocument xmlcrumb = new XmlDocument();
			// Bare ampersands in the crumb XML are escaped before parsing; an already escaped
			// &amp; becomes &amp;amp; and shows doubled.
			xmlcrumb.LoadXml(parTabCrumbs.Value.ToString().Replace("&","&amp;"));
			return xmlcrumb;
		}

		/// <summary>
		/// 获取父节点信息
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="tabID"></param>
		/// <returns></returns>
		public override IDataReader GetTabParent(int portalID, int tabID)
		{
			return null;
		}

		/// <summary>
		/// 获取下层次节点信息
		/// </summary>
		/// <param name="portalID">portalID</param>
		/// <param name="tabID">tabID</param>
		/// <returns></returns>
		public override IDataReader GetTabsEndGrade(int portalID, int tabID)
		{
			throw new Exception("GetTabsEndGrade");
		}
		/// <summary>
		/// 获取所有所需节点信息
		/// </summary>
		/// <param name="portalID">portalID</param>
		/// <returns></returns>
		public override IDataReader GetTabsFlat(int portalID, string uid, string currentLang, bool isMapOA)
		{
			// Passes forceLoad false to the six-argument overload.
			return GetTabsFlat(portalID, false, uid, currentLang, isMapOA); 

		}
		/// <summary>
		/// 获取所有所需节点信息
		/// </summary>
		/// <param name="portalID">portalID</param>
		/// <param name="forceLoad"></param>
		/// <returns></returns>
		public override IDataReader GetTabsFlat(int portalID, bool forceLoad, string uid, string currentLang, bool isMapOA)
		{
			throw new Exception("GetTabsFlat");
		}

		/// <summary>
		/// 获取子节点信息
		/// </summary>
		/// <param name="portalID">portalID</param>
		/// <param name="tabID">tabID</param>
		/// <returns></returns>
		public override IDataReader GetTabsinTab(int portalID, int tabID)
		{
			throw new Exception("GetTabsinTab");
		}
		/// <summary>
		/// 获取上层次节点信息
		/// </summary>
		/// <param name="portalID">portalID</param>
		/// <param name="tabID">tabID</param>
		/// <returns></returns>
		public override ArrayList GetTabsParent(int portalID, int tabID)
		{
			throw new Exception("GetTabsParent");
		}

		/// <summary>
		/// 获取上层节点信息
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="tabID"></param>
		/// <param name="lang"></param>
		/// <returns></returns>
		public override ArrayList GetTabsParent(int portalID, int tabID, string lang, bool isMapOA)
		{
			// Walks the flat tab list from Bridge.BuildFlatTabs and keeps every tab except tabID
			// itself; when isMapOA is false, tabs whose SystemID is "OA" are left out too. With
			// tabs 1, 2 (OA) and 3 and tabID 1, the result is 2 and 3, or only 3.
			ArrayList flatTab = U8Portal.Helpers.Bridge.BuildFlatTabs();
			ArrayList TabsParent = new ArrayList();
			foreach (TabItem ti in flatTab)
			{
				if(isMapOA)
				{
					if (tabID != ti.ID) 
						TabsParent.Add(ti);
				}
				else
				{
					if (tabID != ti.ID && ti.SystemID != "OA")
					{
						TabsParent.Add(ti);
					}
				}
			}
			return TabsParent;
		}    
        
		#region ASP.
		/// <summary>
		/// 注册系统和顶级节点的对应关系
		/// </summary>
		/// <param name="tabID">顶级节点ID</param>
		/// <param name="SysID">系统</param>
		/// <returns></returns>
		public override void RegisterSysTopTabRelation(int tabID, string SysID)
		{
			return;
		}

		/// <summary>
		/// Updates tab display position in the tab list
		/// </summary>
		/// <param name="tabID"></param>
		/// <param name="tabOrder"></param>
		public override void UpdateFixTabOrder(int tabID, int tabOrder)
		{
			return;
		}


        /// <summary>
        /// 修改模块和页签父子关系
		/// 修改页签次序和页签语言等
        /// </summary>
        /// <param name="portalID"></param>
        /// <param name="tabID"></param>
        /// <param name="parentTabID"></param>
        /// <param name="tabName"></param>
        /// <param name="tabOrder"></param>
        /// <param name="authorizedRoles"></param>
        /// <param name="mobileTabName"></param>
        /// <param name="showMobile"></param>
        /// <returns></returns>
		public override void UpdateTab(int portalID, int tabID, int parentTabID, string tabName, int tabOrder, string authorizedRoles, string mobileTabName, bool showMobile)
		{
			// Rewrites six attributes of the tab in the current user's profile: PortalID, TabName,
			// ParentTabID, TabOrder, MobileTabName and ShowMobile; authorizedRoles is not stored.
			// parentTabID is written as its digits, so the "NULL" text of a top-level tab is
			// replaced by whatever number is passed.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			// An unknown tabID leaves node null and the next line throws before anything is
			// written.
			XmlNode node = doc.SelectSingleNode("/Tabs/Tab[@TabID=\"" + tabID + "\"]");

			node.Attributes.GetNamedItem("PortalID").Value = portalID.ToString();

			node.Attributes.GetNamedItem("TabName").Value = tabName;

			node.Attributes.GetNamedItem("ParentTabID").Value = parentTabID.ToString();

			node.Attributes.GetNamedItem("TabOrder").Value = tabOrder.ToString();

			node.Attributes.GetNamedItem("MobileTabName").Value = mobileTabName;

			// Written as "True" or "False", the same spelling AddTab uses.
			node.Attributes.GetNamedItem("ShowMobile").Value = (showMobile) ? "True" : "False";

			string newProfile = doc.OuterXml;

			UpdateTabProfile(uid, newProfile);
		}   

		/// <summary>
		/// Tab counterpart of CreateModuleSettings: returns the loaded profile with a Settings node
		/// ensured under the tab, unsaved. An unknown tab leaves tab null, so AppendChild throws.
		/// </summary>
		private XmlDocument CreateTabSettings(int TabId,string uid)
		{
			string profile = GetTabProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			XmlNode node = doc.SelectSingleNode("Tabs/Tab[@TabID=\"" + TabId + "\"]/Settings");
			if (node == null)
			{
				XmlNode settings = doc.CreateElement("Settings");
				XmlNode tab = doc.SelectSingleNode("Tabs/Tab[@TabID=\"" + TabId + "\"]");

				tab.AppendChild(settings);
			}

			return doc;
		}

		/// <summary>
		/// Inserts or updates a tab setting for a specific tab
		/// </summary>
		/// <param name="tabID">TabID related to the tab setting</param>
		/// <param name="key">Name of the setting</param>
		/// <param name="value">Value of the setting</param>
		public override void UpdateTabCustomSettings(int tabID, string key, string value)
		{
			// Inserts or updates a tab setting, keyed case-sensitively by the key attribute. As in
			// the module version, the document from CreateTabSettings is saved whole at the end.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			XmlDocument doc = CreateTabSettings(tabID, uid);

			XmlNode node = doc.SelectSingleNode("/Tabs/Tab[@TabID=\"" + tabID + "\"]/Settings/Setting[@key=\"" + key + "\"]");
			if (node != null)
			{
				node.Attributes.GetNamedItem("value").Value = value;
			}
			else
			{
				XmlNode n = doc.CreateElement("Setting");
					
				XmlAttribute atKey = doc.CreateAttribute("key");
				atKey.Value = key;

				XmlAttribute atValue = doc.CreateAttribute("value");
				atValue.Value = value;

				n.Attributes.Append(atKey);
				n.Attributes.Append(atValue);

				doc.SelectSingleNode("/Tabs/Tab[@TabID=\"" + tabID + "\"]/Settings").AppendChild(n);
			}

			string newProfile = doc.OuterXml;

			UpdateTabProfile(uid, newProfile);
		}

		/// <summary>
		/// 修改页签的显示顺序
		/// </summary>
		/// <param name="tabID"></param>
		/// <param name="tabOrder"></param>
		/// <returns></returns>
		public override void UpdateTabOrder(int tabID, int tabOrder)
		{
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			// Selects the TabOrder attribute itself and sets its value. A missing tab or attribute
			// returns null and throws NullReferenceException before saving.
			doc.SelectSingleNode("/Tabs/Tab[@TabID=\"" + tabID + "\"]/@TabOrder").Value = tabOrder.ToString();

			string newProfile = doc.OuterXml;

			UpdateTabProfile(uid, newProfile);
		}
		#endregion

		#region IWebJet2.0 使用的Provider函数

		/// <summary>
		/// Returns every TabID of the current user's profile as strings, in document order.
		/// </summary>
		public override System.Collections.ArrayList GetAllTabID()
		{
			ArrayList tabs = new ArrayList();
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetTabProfile(uid);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);

			XmlNodeList nodes = doc.SelectNodes("/Tabs/Tab/@TabID");

			foreach (XmlNode node in nodes)
			{
				tabs.Add(node.Value);
			}
			return tabs;
		}


		public override IDataReader GetAllTabs(string lang)
		{
			throw new Exception("GetAllTabs");
		}

		public override IDataReader GetTabCustomSettings(int tabid)
		{
			throw new Exception("GetTabCustomSettings");
		}

		/// <summary>
		/// 根据模块ID查找模块的GUID
		/// </summary>
		/// <param name="moduleID"></param>
		/// <returns>Guid</returns>
		public override Guid GetModuleGUIDByModuleID(string moduleID)
		{
			// Answers from the current user's module profile, not the database: the Module
			// element's GeneralModDefID attribute is parsed as a Guid. An unknown ID throws
			// NullReferenceException, and an attribute holding "NULL" throws FormatException.
			string uid = PortalSettings.CurrentUser.Identity.ID;
			string profile = GetModuleProfile(uid);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(profile);
			XmlNode node = doc.SelectSingleNode("Modules/Module[@ModuleID=\"" + moduleID + "\"]");
			return new Guid(node.Attributes.GetNamedItem("GeneralModDefID").Value);
		}

		/// <summary>
		/// 根据模块定义ID查找模块的GUID
		/// </summary>
		/// <param name="defId"></param>
		/// <returns></returns>
		public override Guid GetGUIDbyDefId(string defId)
		{
			// Reads the definition GUID for an int definition ID passed as text. No row leaves str
			// empty, and a NULL column gives "NULL"; in either case new Guid throws
			// FormatException.
			string strSQL = "SELECT GeneralModDefID FROM rb_ModuleDefinitions where ModuleDefID = @ModuleDefID";
			SqlParameter[] param =
						  {
							  new SqlParameter("@ModuleDefID", defId)
						  };

			IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);
			string str = string.Empty;
			if (reader.Read())
			{
				str = GetField(reader["GeneralModDefID"]);
			}
			reader.Close();

			return new Guid(str);
		}

		/// <summary>
		/// 获取模块的默认操作与权限ID的对照关系
		/// </summary>
		/// <returns></returns>
		private Hashtable GetModuleDefinitionAction()
		{
			// Builds one lookup of permission IDs for all default actions and keeps it in
			// CurrentCache. Each key joins the trimmed, lowercased module GUID, an underscore and
			// the action name as stored, so " AB12 " with "Delete" becomes "ab12_Delete". Two rows
			// producing the same key make Hashtable.Add throw, and nothing is cached.
			string key = U8Portal.Caching.CacheKeyManager.BuildCacheKey("ModuleDefinitionAction");
			string strSQL = "SELECT cModuleGUID,cActionName,cPermID FROM rb_ModuleDefaultActions";
			Hashtable permIDs = null;
			if(!CurrentCache.Exists(key))
			{
				permIDs = new Hashtable();

				DataSet ds = SqlHelper.ExecuteDataset(GetConnectionString(),CommandType.Text, strSQL);
				DataRowCollection drc = ds.Tables[0].Rows;
				for(int i=0;i<drc.Count;i++)
				{
					permIDs.Add(drc[i]["cModuleGUID"].ToString().Trim().ToLower()+"_"+drc[i]["cActionName"].ToString(), drc[i]["cPermID"].ToString());
				}

				CurrentCache.Insert(key, permIDs);
			}
			else
			{
				permIDs = (Hashtable)CurrentCache.GetCache(key);
			}

			return permIDs;
		}

		/// <summary>
		/// 根据模块ID和操作名，获取权限ID
		/// </summary>
		/// <param name="moduleGUID"></param>
		/// <param name="actionName"></param>
		/// <returns></returns>
		public override string GetPermIDByModuleGUID(string moduleGUID,string actionName)
		{
			try
			{
				// The caller's GUID is lowered and trimmed the same way, but braces or other
				// formatting are not removed, and the action name must match in case. Any
				// exception, including a failed database read while building the cache, yields an
				// empty string, the same result as an unknown pair.
				object obj = GetModuleDefinitionAction()[moduleGUID.ToLower().Trim()+"_"+actionName];
				if(obj == null) return string.Empty;
				else return obj.ToString();
			}
			catch(Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// 从缓存中获取所有用户的ID与姓名
		/// </summary>
		/// <returns></returns>
		private Hashtable GetAllUserDataFromCache()
		{
			// Loads every user's ID and name from ua_user in the system database. The table is
			// kept in session-scoped cache under a key computed from the system connection string.
			// A NULL name or a duplicate ID makes GetString or Add throw.
			string key = U8Portal.Helpers.Bridge.GetAllUserCacheKey(GetUFSystemConnectionString());
			Hashtable userData = null;
			if(!CurrentCache.ExistsBaseOnSession(key))
			{
				userData = new Hashtable();

				string strSql = "select cuser_id, cuser_name from ua_user";

				IDataReader reader = SqlHelper.ExecuteReader(GetUFSystemConnectionString(), CommandType.Text, strSql);
				while (reader.Read())
				{
					userData.Add(reader.GetString(0),reader.GetString(1));
				}
				reader.Close();

				CurrentCache.AddCacheBaseOnSession(key, userData);
			}
			else
			{
				userData = (Hashtable)CurrentCache.ReadCacheBaseOnSession(key);
			}

			return userData;
		}

		/// <summary>
		/// 根据userID，从缓存中获取UserName
		/// </summary>
		/// <param name="userID"></param>
		/// <returns></returns>
		public override string GetUserFullNameByUserID(string userID)
		{
			Hashtable table = GetAllUserDataFromCache();
			// Unknown IDs return an empty string rather than null.
			if (table[userID] != null)
				return table[userID].ToString();
			else return string.Empty;
		}

		/// <summary>
		/// 根据用户姓名，获取用户ID
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public override string GetUserIDByUserFullName(string userName)
		{
			Hashtable table = GetAllUserDataFromCache();
			Hashtable userIDs = new Hashtable();
			// Builds the reverse name-to-ID map on every call; of two users with the same full name
			// one is kept.
			IDictionaryEnumerator it = table.GetEnumerator();
			while (it.MoveNext())
			{
				userIDs[it.Value] = it.Key;
			}
			// A name with no user returns an empty string.
			if (userIDs[userName] != null)
				return userIDs[userName].ToString();
			else return string.Empty;
		}


		public override System.Collections.ArrayList GetDataManager(U8Portal.Rights.RightsProvider rp)
		{
			// Returns the distinct user IDs holding the 'admin' authority for the account and year
			// of rp. That covers users listed directly plus members of groups that hold it (rows
			// with iisuser=0). Results are cached per session under a key that includes AccID and
			// AccYear, so each account-year pair is queried once per session.
			string key = CacheKeyManager.BuildCacheKey("GetDataManager", rp.AccID, rp.AccYear);

			ArrayList table = null;
			if(!CurrentCache.ExistsBaseOnSession(key))
			{
				table = new ArrayList();
				
				string cmdtext = "select cuser_id from ua_holdauth where cauth_id = 'admin' and cacc_id=@AccID and iyear=@AccYear union select cuser_id from ua_role where cgroup_id in (select cuser_id from ua_holdauth where cauth_id = 'admin' and cacc_id=@AccID and iyear=@AccYear and iisuser=0)";
				// A null AccID or AccYear is sent as DBNull, and SQL comparisons with NULL match
				// nothing, so the list is then empty.
				SqlParameter[] param = {new SqlParameter("@AccID", (object)rp.AccID ?? DBNull.Value),
										new SqlParameter("@AccYear", (object)rp.AccYear ?? DBNull.Value)
									   };
				// Runs against rp.ConnectionString, the account's database, not the portal or
				// system connection.
				IDataReader reader = SqlHelper.ExecuteReader(rp.ConnectionString, CommandType.Text, cmdtext, param);
				while (reader.Read())
				{
					if(!table.Contains(reader.GetString(0)))
					{
						table.Add(reader.GetString(0));
					}
				}
				reader.Close();
				CurrentCache.AddCacheBaseOnSession(key, table);
			}
			else
			{
				table = (ArrayList)CurrentCache.ReadCacheBaseOnSession(key);
			}

			return table;
		}
		#region Web User相关

		/// <summary>
		/// Creates a new role for a specific portal
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="roleName"></param>
		/// <returns></returns>
		public override int AddRole(int portalID, string roleName)
		{
			// Inserts a role and returns its new ID from the output parameter; a DBNull output
			// makes the cast throw InvalidCastException.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_AddRole", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int, 4);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);

			SqlParameter parRoleName = new SqlParameter("@RoleName", SqlDbType.NVarChar, 50);
			parRoleName.Value = roleName;
			myCommand.Parameters.Add(parRoleName);

			SqlParameter parRoleID = new SqlParameter("@RoleID", SqlDbType.Int, 4);
			parRoleID.Direction = ParameterDirection.Output;
			myCommand.Parameters.Add(parRoleID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

			return (int)parRoleID.Value;
		}

		/// <summary>
		/// Creates a new user for a specific portal
		/// </summary>
		/// <param name="fullName"></param>
		/// <param name="email"></param>
		/// <param name="password"></param>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override int AddUser(string fullName, string email, string password, int portalID)
		{
			// Same output-parameter pattern for users. The sizes cut the name at 50 characters,
			// the email at 100 and the password at 40.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_AddUser", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int, 4);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);

			SqlParameter parName = new SqlParameter("@Name", SqlDbType.NVarChar, 50);
			parName.Value = fullName;
			myCommand.Parameters.Add(parName);

			SqlParameter parEmail = new SqlParameter("@Email", SqlDbType.NVarChar, 100);
			parEmail.Value = email;
			myCommand.Parameters.Add(parEmail);

			SqlParameter parPassword = new SqlParameter("@Password", SqlDbType.NVarChar, 40);
			parPassword.Value = password;
			myCommand.Parameters.Add(parPassword);

			SqlParameter parUserID = new SqlParameter("@UserID", SqlDbType.Int, 4);
			parUserID.Direction = ParameterDirection.Output;
			myCommand.Parameters.Add(parUserID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();

			return (int)parUserID.Value;
		}

		/// <summary>
		/// Creates a new user for a specific portal
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="name"></param>
		/// <param name="company"></param>
		/// <param name="address"></param>
		/// <param name="city"></param>
		/// <param name="zip"></param>
		/// <param name="countryID"></param>
		/// <param name="stateID"></param>
		/// <param name="pIva"></param>
		/// <param name="cFiscale"></param>
		/// <param name="phone"></param>
		/// <param name="fax"></param>
		/// <param name="email"></param>
		/// <param name="sendNewsletter"></param>
		/// <returns></returns>
		public override int AddUser(int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva, string cFiscale, string phone, string fax, string password, string email, bool sendNewsletter)
		{
			throw new Exception("No Implement AddUser");
		}

		/// <summary>
		/// Add a user-role relationship in the database
		/// </summary>
		/// <param name="roleID">Role ID</param>
		/// <param name="userID">User ID</param>
		public override void AddUserRole(int roleID, int userID)
		{
			// Links an existing role and user by their int IDs in one procedure call.
			SqlConnection myConnection = new SqlConnection(GetConnectionString());
			SqlCommand myCommand = new SqlCommand("rb_AddUserRole", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parUserID = new SqlParameter("@UserID", SqlDbType.Int, 4);
			parUserID.Value = userID;
			myCommand.Parameters.Add(parUserID);

			SqlParameter parRoleID = new SqlParameter("@RoleID", SqlDbType.Int, 4);
			parRoleID.Value = roleID;
			myCommand.Parameters.Add(parRoleID);

			myConnection.Open();
			myCommand.ExecuteNonQuery();
			myConnection.Close();
		}

		/// <summary>
		/// Removes a role from the database
		/// </summary>
		/// <param name="roleID"></param>
		public override void DeleteRole(int roleID)
		{
			throw new Exception("No Implement DeleteRole");
		}

		/// <summary>
		/// Removes a user from the database
		/// </summary>
		/// <param name="userID"></param>
		public override void DeleteUser(int userID)
		{
			throw new Exception("No Implement DeleteUser");
		}

		/// <summary>
		/// Deletes a user-role association from the database
		/// </summary>
		/// <param name="roleID"></param>
		/// <param name="userID"></param>
		public override void DeleteUserRole(int roleID, int userID)
		{
			throw new Exception("No Implement DeleteUserRole");
		}

		/// <summary>
		/// Gets users-related information by email and portal
		/// </summary>
		/// <param name="email"></param>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetCurrentUser(string email, int portalID)
		{
			throw new Exception("No Implement GetCurrentUser");
		}

		/// <summary>
		/// Get UserID
		/// </summary>
		/// <param name="UserEmail"></param>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override int GetCurrentUserID(string UserEmail, int portalID)
		{
			throw new Exception("No Implement GetCurrentUserID");
		}

		/// <summary>
		/// Gets roles for a specific portal
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetPortalRoles(int portalID)
		{
			throw new Exception("No Implement GetPortalRoles");
		}

		/// <summary>
		/// Retrieves all users assigned to a role, per portal
		/// </summary>
		/// <param name="roleID"></param>
		/// <returns>DataReader</returns>
		public override IDataReader GetRoleMembers(int roleID)
		{
			throw new Exception("No Implement GetRoleMembers");
		}

		/// <summary>
		/// Retrieves all roles assigned to a user
		/// </summary>
		/// <param name="email"></param>
		/// <param name="portalID"></param>
		/// <returns>Retrieves all roles assigned to a user</returns>
		public override string[] GetRoles(string email, int portalID)
		{
			throw new Exception("No Implement GetRoles");
		}

		public override IDataReader GetRolesByUser(string email, int portalID)
		{
			throw new Exception("No Implement GetRolesByUser");
		}

		/// <summary>
		/// Gets a single user by email
		/// </summary>
		/// <param name="email"></param>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetSingleUser(string email, int portalID)
		{
            // With a single user base every portal shares the users of portal 0, so the caller's
            // portalID is replaced. The connection comes from PortalSettings.PortalConnString, not
            // from the session-held PortalConnection used elsewhere.
            if(PortalSettings.UseSingleUserBase) portalID = 0;
            
			SqlConnection myConnection = new SqlConnection(PortalSettings.PortalConnString);
			SqlCommand myCommand = new SqlCommand("rb_GetSingleUser", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);

			SqlParameter parEmail = new SqlParameter("@Email", SqlDbType.NVarChar, 100);
			parEmail.Value = email;
			myCommand.Parameters.Add(parEmail);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			
		}

		public override IDataReader GetSingleUser(string email, int portalID,string IDLang)
		{
            // Same lookup with @IDLang added. NChar(2) pads a one-letter code with a space and
            // cuts longer ones to two characters.
            if(PortalSettings.UseSingleUserBase) portalID = 0;
            
			SqlConnection myConnection = new SqlConnection(PortalSettings.PortalConnString);
			SqlCommand myCommand = new SqlCommand("rb_GetSingleUser", myConnection);
			myCommand.CommandType = CommandType.StoredProcedure;

			SqlParameter parPortalID = new SqlParameter("@PortalID", SqlDbType.Int);
			parPortalID.Value = portalID;
			myCommand.Parameters.Add(parPortalID);

			SqlParameter parEmail = new SqlParameter("@Email", SqlDbType.NVarChar, 100);
			parEmail.Value = email;
			myCommand.Parameters.Add(parEmail);

			SqlParameter parIDLang = new SqlParameter("@IDLang", SqlDbType.NChar, 2);
			parIDLang.Value = IDLang;
			myCommand.Parameters.Add(parIDLang);

			myConnection.Open();
			SqlDataReader result = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return result;			
		}

		/// <summary>
		/// Gets all users that are not already authorized
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetUncheckedUsers(int portalID)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Get users
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override DataSet GetUsers(int portalID)
		{
			throw new Exception("No Implement");
		}


		/// <summary>
		/// Returns amount of users based on role
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override int GetUsersCount(int portalID)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Method left for backwards compatibility only
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetUsersNoPassword(int portalID)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Gets all user information for a portal
		/// </summary>
		/// <param name="portalID"></param>
		/// <returns></returns>
		public override IDataReader GetUsersReader(int portalID)
		{
			throw new Exception("No Implement");
		}


		/// <summary>
		/// Updates role name for a specific portal
		/// </summary>
		/// <param name="roleID"></param>
		/// <param name="roleName"></param>
		public override void UpdateRole(int roleID, string roleName)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Update an existing user for a specific portal
		/// </summary>
		/// <param name="oldUserID"></param>
		/// <param name="userID"></param>
		/// <param name="portalID"></param>
		/// <param name="name"></param>
		/// <param name="password"></param>
		/// <param name="email"></param>
		public override void UpdateUser(int oldUserID, int userID, int portalID, string name, string password, string email)
		{
			throw new Exception("No Implement");
		}

		public override void UpdateUser(int userID, string name, string email, string password, int portalID, bool SendNewsletter)
		{
			throw new Exception("No Implement");
		}

		public override int UpdateUser(int userID, string Name, string Company, string Address, string City, string Zip, string Phone, string Fax, string PIva, string CFiscale, bool SendNewsletter, string IDCountry, int IDState)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Update an existing user for a specific portal.(with country and state)
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="name"></param>
		/// <param name="company"></param>
		/// <param name="address"></param>
		/// <param name="city"></param>
		/// <param name="zip"></param>
		/// <param name="countryID"></param>
		/// <param name="stateID"></param>
		/// <param name="pIva"></param>
		/// <param name="cFiscale"></param>
		/// <param name="phone"></param>
		/// <param name="fax"></param>
		/// <param name="email"></param>
		/// <param name="sendNewsletter"></param>
		public override void UpdateUser(int userID, int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva,  string cFiscale, string phone, string fax, string email, bool sendNewsletter)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Updates an existing user.(with country and state)
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="portalID"></param>
		/// <param name="name"></param>
		/// <param name="company"></param>
		/// <param name="address"></param>
		/// <param name="city"></param>
		/// <param name="zip"></param>
		/// <param name="countryID"></param>
		/// <param name="stateID"></param>
		/// <param name="pIva"></param>
		/// <param name="cFiscale"></param>
		/// <param name="phone"></param>
		/// <param name="fax"></param>
		/// <param name="email"></param>
		/// <param name="sendNewsletter"></param>
		public override void UpdateUser(int userID, int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva, string cFiscale, string phone, string fax, string password, string email, bool sendNewsletter)
		{
			throw new Exception("No Implement");
		}

		/// <summary>
		/// Update an existing user for a specific portal.(with country, state, fiscalcode and vat)
		/// </summary>
		/// <param name="portalID"></param>
		/// <param name="name"></param>
		/// <param name="company"></param>
		/// <param name="address"></param>
		/// <param name="city"></param>
		/// <param name="zip"></param>
		/// <param name="countryID"></param>
		/// <param name="stateID"></param>
		/// <param name="pIva"></param>
		/// <param name="cFiscale"></param>
		/// <param name="phone"></param>
		/// <param name="fax"></param>
		/// <param name="email"></param>
		/// <param name="sendNewsletter"></param>
		public override void UpdateUser(int oldUserID, int userID, int portalID, string name, string company, string address, string city, string zip, string countryID, int stateID, string pIva, string cFiscale, string phone, string fax, string password, string email, bool sendNewsletter)
		{
			throw new Exception("No Implement");
		}

		public override void UpdateUserCheckEmail(int userID, int CheckedEmail)
		{
			throw new Exception("No Implement");
		}

		public override void UpdateUserSetPassword(int userID, string Password)
		{
			throw new Exception("No Implement");
		}

		public override void UpdateUserPwd(string userID, string userPwd)
		{   
			// Writes the new value into ua_user in the system database. An unknown user ID changes
			// zero rows and raises no error.
			string strSql = "update ua_user set cPassword=@Password where cUser_ID=@UserID";
			SqlParameter[] param = {new SqlParameter("@UserID",userID),
									new SqlParameter("@Password",userPwd)
								   };
			SqlHelper.ExecuteNonQuery(this.GetUFSystemConnectionString(), CommandType.Text, strSql, param);
		}

		public override bool CheckUserWithPwd(string userID, string userPwd)
		{
			// True when at least one ua_user row has both values. The equality tests run in SQL
			// Server, so case sensitivity follows the columns' collation.
			string SQL = "select * from ua_user where cuser_id=@UserID and cpassword=@Password";
			SqlParameter[] param = {new SqlParameter("@UserID", userID),
								   new SqlParameter("@Password", userPwd)
								   
								   };

			bool found = false;
			IDataReader reader = SqlHelper.ExecuteReader(this.GetUFSystemConnectionString(), CommandType.Text, SQL, param);
			if (reader.Read())
			{
				found = true;
			}
			reader.Close();
			return found;
		}
		#endregion

		#region SubSystem

		public override DataTable GetUFSubSystems()
		{
			// Reads the sub-system definitions once and serves later calls from CurrentCache for
			// as long as the entry stays there.
			string key = U8Portal.Caching.CacheKeyManager.BuildCacheKey("Function:GetUFSubSystems");
			DataTable result = null;
			if (CurrentCache.GetCache(key) == null)
			{
				result = SqlHelperWrapper.ExecuteDataset(CommandType.Text, "select * from rb_SubSystemDefinitions").Tables[0];
				CurrentCache.Insert(key, result);
			}
			else
			{
				result = (DataTable)CurrentCache.GetCache(key);
			}
			return result;
		}

		public override DataTable GetUFSubSystemSettings(string sysId, string lang)
		{
			// The key holds sysId and lang, so each system and language is cached on its own.
			string key = U8Portal.Caching.CacheKeyManager.BuildCacheKey("Function:GetUFSubSystemSettings", sysId, lang);
			DataTable result = null;
			if (CurrentCache.GetCache(key) == null)
			{
				// Values are supplied by position, sysId first and lang second, so they must
				// follow the procedure's parameter order.
				result = SqlHelperWrapper.ExecuteDataset("rb_GetSubSystemSettings", new object[] { sysId, lang }).Tables[0];
				CurrentCache.Insert(key, result);
			}
			else
			{
				result = (DataTable)CurrentCache.GetCache(key);
			}
			return result;
		}

		public override int DeleteUFSubSystem(string sysId)
		{
			// Deletes the settings rows first, then the definition, in one batch. The return value
			// is the total number of rows affected by both statements: 3 settings plus 1
			// definition gives 4, and an unknown ID gives 0.
			string SQL = @"DELETE FROM rb_SubSystemSettings
						WHERE (cSystemID = @cSystemID);DELETE FROM rb_SubSystemDefinitions WHERE (cSystemID = @cSystemID)";
			SqlParameter[] param = {new SqlParameter("@cSystemID", sysId)};

			return SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, SQL, param);
		}

		/// <summary>
		/// Inserts a sub-system definition and its custom settings inside one transaction. Either
		/// both commands take effect or, on an exception, the rollback also undoes the definition
		/// insert. Returns 0 on success.
		/// </summary>
		public override int AddUFSubSystemSettings(string SystemID, string SystemName, string SystemVersion, string AppServerName, string AppServerPort, string AppServerURL, string LoginURL, bool IsAvailable, string Description, System.Collections.Hashtable CustomSettings)
		{
			SqlConnection myConnection = new SqlConnection(this.GetConnectionString());
			try
			{
				SqlCommand myCommand = new SqlCommand("insert into rb_SubSystemDefinitions ", myConnection);
				SqlTransaction myTransaction = null;
				// The INSERT names no columns, so the nine values must follow the table's column
				// order exactly. Null strings are stored as empty strings, and IsAvailable as the
				// text "1" or "0".
				myCommand.CommandText += "values (@SystemID, @SystemName, @SystemVersion, @AppServerName, @AppServerPort, @AppServerURL, @LoginURL, @IsAvailable, @Description)\n";
				myCommand.Parameters.AddWithValue("@SystemID", SystemID ?? "");
				myCommand.Parameters.AddWithValue("@SystemName", SystemName ?? "");
				myCommand.Parameters.AddWithValue("@SystemVersion", SystemVersion ?? "");
				myCommand.Parameters.AddWithValue("@AppServerName", AppServerName ?? "");
				myCommand.Parameters.AddWithValue("@AppServerPort", AppServerPort ?? "");
				myCommand.Parameters.AddWithValue("@AppServerURL", AppServerURL ?? "");
				myCommand.Parameters.AddWithValue("@LoginURL", LoginURL ?? "");
				myCommand.Parameters.AddWithValue("@IsAvailable", (IsAvailable ? 1 : 0).ToString());
				myCommand.Parameters.AddWithValue("@Description", Description ?? "");

				SqlCommand command = new SqlCommand("", myConnection);
				command.Parameters.AddWithValue("@SystemID", SystemID ?? "");
				bool hasSettings = false;
				int index = 0;
				// Each setting gets numbered parameters, all sharing @SystemID: two entries
				// produce two INSERT lines using @Key0/@Value0 and @Key1/@Value1. Hashtable order
				// decides which entry gets which number. A null CustomSettings, or a null value
				// reaching ToString, throws before the connection opens.
				IDictionaryEnumerator it = CustomSettings.GetEnumerator();
				while (it.MoveNext())
				{
					command.CommandText += "insert into rb_SubSystemSettings (cSystemID, cSettingKey, cSettingValue) " +
						"values (@SystemID, @Key" + index + ", @Value" + index + ")\n";
					command.Parameters.AddWithValue("@Key" + index, it.Key.ToString());
					command.Parameters.AddWithValue("@Value" + index, it.Value.ToString());
					index++;
					hasSettings = true;
				}
				try
				{
					myConnection.Open();
					myTransaction = myConnection.BeginTransaction();
					myCommand.Transaction = myTransaction;
					myCommand.ExecuteNonQuery();
					// The settings batch runs only when there was at least one entry, because
					// SqlCommand refuses to execute an empty CommandText.
					if (hasSettings)
					{
						command.Transaction = myTransaction;
						command.ExecuteNonQuery();
					}
					myTransaction.Commit();
				}
				catch (Exception ex)
				{
					if (myTransaction != null)
						myTransaction.Rollback();
					throw ex;
				}
				finally
				{
					myConnection.Close();
				}

				return 0;
			}
			finally
			{
				if (myConnection != null)
					myConnection.Dispose();
			}
		}

		public override bool UpdateUFSubSystemSettings(string SystemID, string SystemName, string SystemVersion, string AppServerName, string AppServerPort, string AppServerURL, string LoginURL, bool IsAvailable, string Description, System.Collections.Hashtable Settings)
		{
			SqlConnection myConnection = new SqlConnection(this.GetConnectionString());
			try
			{
				// For the "OA" sub-system, compared case-insensitively through ToUpper, the server
				// name is stored as empty. A null SystemID throws here.
				if (SystemID.ToUpper() == "OA")
				{
					AppServerName = "";
				}

				// One batch updates the definition, deletes all its settings and re-inserts those
				// in Settings, so the stored settings become exactly the passed table; an empty
				// table clears them. bIsAvailable is written into the text as a literal 1 or 0.
				SqlCommand myCommand = new SqlCommand("update rb_SubSystemDefinitions set", myConnection);
				myCommand.CommandText += " cSystemName = @SystemName,";
				myCommand.CommandText += " cSystemVersion = @SystemVersion,";
				myCommand.CommandText += " cAppServerName = @AppServerName,";
				myCommand.CommandText += " cAppServerPort = @AppServerPort,";
				myCommand.CommandText += " cAppServerURL = @AppServerURL,";
				myCommand.CommandText += " cLoginURL = @LoginURL,";
				myCommand.CommandText += " bIsAvailable = " + (IsAvailable ? 1 : 0) + ",";
				myCommand.CommandText += " cDescription = @Description";
				myCommand.CommandText += " where cSystemID = @SystemID\n";
				myCommand.CommandText += "delete from rb_SubSystemSettings where cSystemID = @SystemID\n";
				myCommand.Parameters.AddWithValue("@SystemID", SystemID);
				myCommand.Parameters.AddWithValue("@SystemName", SystemName ?? "");
				myCommand.Parameters.AddWithValue("@SystemVersion", SystemVersion ?? "");
				myCommand.Parameters.AddWithValue("@AppServerName", AppServerName ?? "");
				myCommand.Parameters.AddWithValue("@AppServerPort", AppServerPort ?? "");
				myCommand.Parameters.AddWithValue("@AppServerURL", AppServerURL ?? "");
				myCommand.Parameters.AddWithValue("@LoginURL", LoginURL ?? "");
				myCommand.Parameters.AddWithValue("@Description", Description ?? "");

				int index = 0;
				IDictionaryEnumerator it = Settings.GetEnumerator();
				while (it.MoveNext())
				{
					myCommand.CommandText += "insert into rb_SubSystemSettings (cSystemID, cSettingKey, cSettingValue) " +
						"values (@SystemID, @Key" + index + ", @Value" + index + ")\n";
					// Convert.ToString turns a null value into an empty string, where the ToString
					// call in AddUFSubSystemSettings would throw.
					myCommand.Parameters.AddWithValue("@Key" + index, Convert.ToString(it.Key));
					myCommand.Parameters.AddWithValue("@Value" + index, Convert.ToString(it.Value));
					index++;
				}

				try
				{
					myConnection.Open();
					// The batch's first statement is the definition update; its own count is the answer.
					int updated = -1;
					myCommand.StatementCompleted += delegate(object sender, StatementCompletedEventArgs e) { if (updated < 0) updated = e.RecordCount; };
					myCommand.ExecuteNonQuery();
					// Returns true only when exactly one definition row was updated; an unknown
					// SystemID gives 0 and therefore false.
					return (updated == 1);
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					myConnection.Close();
				}
			}
			finally
			{
				if (myConnection != null)
					myConnection.Dispose();
			}
		}

		public override DataSet GetSingleUFSubSystemSettings(string systemID)
		{
			// Both SELECTs run in one batch, so Fill creates two tables: Tables[0] holds the
			// definition and Tables[1] its settings. The using block disposes the connection that
			// Fill opened and closed.
			using (SqlConnection myConnection = new SqlConnection(this.GetConnectionString()))
			{
				SqlDataAdapter myAdapter = new SqlDataAdapter("select * from rb_SubSystemDefinitions where cSystemID = @cSystemID \n" +
					"select * from rb_SubSystemSettings where cSystemID = @cSystemID", myConnection);
				myAdapter.SelectCommand.Parameters.AddWithValue("@cSystemID", systemID ?? "");
				DataSet set = new DataSet();
				myAdapter.Fill(set);
				return set;
			}
		}
		#endregion

		#region Profile & multiple-DB相关
		
		public override IDataReader GetProfile(string uid, int portalId)
		{
			// Returns a reader over the user's generic profile rows for one portal; the caller
			// must close it.
			string strSQL = "select * from uf_Profile where  UserId = @UserId and PortalId = @PortalId";
			SqlParameter[] param =
						  {
							  new SqlParameter("@UserId", uid),
							  new SqlParameter("@PortalId", portalId)
						  };

			return SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);

		}

		public override void CreateProfile(string uid, int portalId)
		{
			// Starts the profile with empty data and the current server time; UpdateProfile fills
			// it in later.
			string strSQL = @"INSERT INTO uf_Profile
								(UserId, PortalId, ProfileData, CreatedDate) 
								VALUES (@UserId, @PortalId, '', GETDATE())";
			SqlParameter[] param =
						{
							new SqlParameter("@UserId", uid),
							new SqlParameter("@PortalId", portalId)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);

		}

		public override void UpdateProfile(string uid, int portalId, string profileData)
		{
			// Each update also resets CreatedDate to the current time, so after any update the
			// column records the last write.
			string strSQL = @"UPDATE uf_Profile SET ProfileData = @profileData, CreatedDate = GETDATE() 
						WHERE (UserId = @UserId) AND (PortalId = @PortalId)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserId", uid),
							new SqlParameter("@PortalId", portalId),
							new SqlParameter("@ProfileData", profileData)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
		}

		public override void UpdateUsersOnline(Hashtable userList)
		{
			// Sends one stored-procedure call per user. Keys must be strings and values
			// OnlineUserInfo: another key type fails the foreach cast, and another value type
			// becomes null through as and throws at userInfo.UserID.
			if (userList.Count != 0)
			{
				foreach (string userId in userList.Keys)
				{
					OnlineUserInfo userInfo = userList[userId] as OnlineUserInfo;
					
					SqlParameter[] arParams = new SqlParameter[4];
					arParams[0] = new SqlParameter("@UserID", userInfo.UserID);
					arParams[1] = new SqlParameter("@PortalID", userInfo.PortalID);
					arParams[2] = new SqlParameter("@TabID", userInfo.TabID);
					arParams[3] = new SqlParameter("@LastActiveDate", userInfo.LastActiveDate);

					SqlHelperWrapper.ExecuteNonQuery(CommandType.StoredProcedure,"UpdateOnlineUser",arParams);

				}
			}
		}
        
		public override void DeleteUsersOnline(int time)
		{
			// The meaning and unit of @Time are set by the DeleteUsersOnline procedure; this
			// method only forwards the number.
			SqlParameter[] arParams = new SqlParameter[1];
			arParams[0] = new SqlParameter("@Time", time);

			SqlHelperWrapper.ExecuteNonQuery(CommandType.StoredProcedure, "DeleteUsersOnline",arParams);
		}

		public override DataTable GetUserOnline()
		{
            return null;
		}

		public override Hashtable GetPortalSettingsProfile(string uid)
		{
			Hashtable table = null;
			
			// Per-user cache: the key combines the Bridge's key with uid. The portal-0 settings
			// are loaded into a Hashtable keyed by SettingName, and a duplicate name makes Add
			// throw before anything is cached.
			string key = U8Portal.Caching.CacheKeyManager.BuildCacheKey(U8Portal.Helpers.Bridge.GetMisCacheKey(), uid);
			if(!CurrentCache.Exists(key))
			{
				table = new Hashtable();

				string strSql = "SELECT PortalID, UserID, SettingName, SettingValue FROM rb_PortalSettings_Profile" +
					"	WHERE (PortalID = 0) AND (UserID = @UserID)";

				SqlParameter[] param ={
										  new SqlParameter("@UserID",uid)
									  };

				IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSql, param);

				while (reader.Read())
				{
					table.Add(reader["SettingName"].ToString(),reader["SettingValue"].ToString());
				}
				reader.Close();

				CurrentCache.Insert(key, table);
			}
			else
			{
				table = (Hashtable)CurrentCache.GetCache(key);
			}

			return table;
		}

		/// <summary>
		/// Drops the cached profiles both before and after the write; each of the six
		/// profile-changing methods in this class does the same.
		/// </summary>
		public override void CreateModuleProfile(string UserID, string ProfileData)
		{
			U8Portal.Helpers.Bridge.RemoveProfileCache();
			// A plain INSERT with no existence check, unlike CreateTabProfile.
			// CloneModules4Profile calls it only after HasModuleProfile returns false.
			string strSQL = "INSERT INTO rb_Modules_Profile(ProfileData, UserID) VALUES (@ProfileData, @UserID)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID",UserID),
							new SqlParameter("@ProfileData",ProfileData)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
			U8Portal.Helpers.Bridge.RemoveProfileCache();
		}

		public override string GetModuleProfile(string UserID)
		{
			// Returns the first row's XML text, an empty string when the user has no row, or
			// "NULL" when the column is NULL. Callers pass the result to LoadXml, which rejects
			// both of the last two.
			string strSQL = "SELECT ProfileData FROM rb_Modules_Profile WHERE (UserID = @UserID)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID", UserID)
						};

			IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);

			string str = string.Empty;
			if (reader.Read())
			{
				str = GetField(reader["ProfileData"]);
			}
			reader.Close();

			return str;
		}


		/// <summary>
		/// Same read against the database named by connString instead of the session's connection;
		/// the GetTabIDByModuleGUID overload that takes a connection string uses it.
		/// </summary>
		public override string GetModuleProfile(string UserID, string connString)
		{
			string strSQL = "SELECT ProfileData FROM rb_Modules_Profile WHERE (UserID = @UserID)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID", UserID)
						};

			IDataReader reader = SqlHelper.ExecuteReader(connString, CommandType.Text, strSQL, param);
            string str = string.Empty;
            if (reader.Read())
            {
                str = GetField(reader["ProfileData"]);
            }
			reader.Close();

			return str;
		}


		/// <summary>
		/// 更新模块信息
		/// </summary>
		/// <param name="UserID">当前登录用户ID</param>
		/// <param name="ProfileData">用户权限XML信息</param>
		public override void UpdateModuleProfile(string UserID, string ProfileData)
		{
			// An UPDATE only: for a user without a profile row nothing is written and no error is
			// raised.
			U8Portal.Helpers.Bridge.RemoveProfileCache();
			string strSQL = @"UPDATE rb_Modules_Profile
							SET ProfileData = @ProfileData
							WHERE (UserID = @UserID)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID",UserID),
							new SqlParameter("@ProfileData",ProfileData)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
			U8Portal.Helpers.Bridge.RemoveProfileCache();
		}

		public override void DeleteModuleProfile(string UserID)
		{
			U8Portal.Helpers.Bridge.RemoveProfileCache();
			string strSQL = @"DELETE FROM rb_Modules_Profile WHERE (UserID = @UserID)";

			SqlParameter[] param =
						{
							new SqlParameter("@UserID", UserID)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
			U8Portal.Helpers.Bridge.RemoveProfileCache();
		}

		public override void CreateTabProfile(string UserID, string profileData)
		{
			U8Portal.Helpers.Bridge.RemoveProfileCache();
			// The IF NOT EXISTS guard makes the call a no-op for a user who already has a tab
			// profile.
			string strSQL = @"IF NOT EXISTS (SELECT * FROM rb_Tabs_Profile WHERE UserID = @UserID) 
								INSERT INTO rb_Tabs_Profile(UserID, ProfileData) VALUES (@UserID, @ProfileData)";

			SqlParameter[] param =
						{
							new SqlParameter("@UserID",UserID),
							new SqlParameter("@ProfileData", profileData)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
			U8Portal.Helpers.Bridge.RemoveProfileCache();
		}

		/// <summary>
		/// 获取当前用户权限XML信息
		/// </summary>
		/// <param name="UserID">用户ID</param>
		/// <returns>权限XML信息</returns>
		public override string GetTabProfile(string UserID)
		{
			// Same contract as GetModuleProfile: an empty string without a row, and "NULL" for a
			// NULL column.
			string strSQL = "SELECT ProfileData FROM rb_Tabs_Profile WHERE (UserID = @UserID)";
			SqlParameter[] param =
						{
				 new SqlParameter("@UserID",UserID)
						};

			IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);

			string str = string.Empty;
			if (reader.Read())
			{
				str = GetField(reader["ProfileData"]);
			}
			reader.Close();

			return str;
		}

		public override string GetTabProfile(string UserID, string connString)
		{
			string strSQL = "SELECT ProfileData FROM rb_Tabs_Profile WHERE (UserID = @UserID)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID", UserID)
						};

			IDataReader reader = SqlHelper.ExecuteReader(connString, CommandType.Text, strSQL, param);
            string str = string.Empty;
            if (reader.Read())
            {
                str = GetField(reader["ProfileData"]);
            }
			reader.Close();

			return str;
		}

		public override void UpdateTabProfile(string UserID, string profileData)
		{
			// Replaces the user's tab XML as a whole string; for an unknown user nothing changes.
			U8Portal.Helpers.Bridge.RemoveProfileCache();
			string strSQL = @"UPDATE rb_Tabs_Profile 
								SET ProfileData =@ProfileData
								WHERE (UserID = @UserID)";

			SqlParameter[] param =
						{
							new SqlParameter("@UserID", UserID),
							new SqlParameter("@ProfileData", profileData)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
			U8Portal.Helpers.Bridge.RemoveProfileCache();
		}



		public override void DeleteTabProfile(string UserID)
		{
			U8Portal.Helpers.Bridge.RemoveProfileCache();
			// Removes the user's tab profile, so the next CloneTabs4Profile call for that user
			// builds a new one.
			string strSQL = @"DELETE FROM rb_Tabs_Profile WHERE (UserID = @UserID)";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID", UserID)
						};

			SqlHelperWrapper.ExecuteNonQuery(CommandType.Text, strSQL, param);
			U8Portal.Helpers.Bridge.RemoveProfileCache();
		}

		private bool HasTabProfile(string uid)
		{
			// True when at least one row exists; cloning uses it so that only users without a
			// profile get one.
			string strSQL = "SELECT UserID FROM rb_Tabs_Profile WHERE UserID = @UserID";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID", uid)
						};

			IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);
			bool result = false;

			if (reader.Read()) result = true;

			reader.Close();
			return result;

		}

		private bool HasModuleProfile(string uid)
		{
			string strSQL = "SELECT UserID FROM rb_Modules_Profile WHERE UserID = @UserID";
			SqlParameter[] param =
						{
							new SqlParameter("@UserID", uid)
						};

			IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);
			bool result = false;

			if (reader.Read()) result = true;

			reader.Close();
			return result;
		}

		/// <summary>
		/// 獲取指定TabID的設置
		/// </summary>
		/// <param name="tabid"></param>
		/// <returns></returns>
		private IDataReader GetTabSettings(string tabid)
		{
			// Reads a tab's settings from rb_TabSettings for the cloning code; the caller closes
			// the reader.
			string strSQL = @"SELECT SettingName, SettingValue FROM rb_TabSettings WHERE (TabID = @TabID)";

			SqlParameter[] param =
						{
							new SqlParameter("@TabID", tabid)
						};

			return SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);
		}


        /// <summary>
		/// 獲取指定ModuleID的設置
		/// </summary>
		/// <param name="mid"></param>
		/// <returns></returns>
		private IDataReader GetModuleSettings(string mid)
		{
			// Reads a module's settings from rb_ModuleSettings for the cloning code; the caller
			// closes the reader.
			string strSQL = @"SELECT SettingName, SettingValue FROM rb_ModuleSettings WHERE (ModuleID = @ModuleID)";

			SqlParameter[] param =
						{
							new SqlParameter("@ModuleID", mid)
						};

			return SqlHelperWrapper.ExecuteReader(CommandType.Text, strSQL, param);
		}

        public override void CloneModules4Profile(string uid)
        {
            // Creates the user's module profile once; when a row already exists nothing happens. A
            // shared template row for user 'All User' is copied verbatim when present. Otherwise
            // the XML is generated from every rb_Modules row joined to its definitions.
            if (!HasModuleProfile(uid))
            {
				string profile = ExistsModuleTemplate();
				if (profile != "")
				{
					CreateModuleProfile(uid, profile);
				}
                else
                {
                    string sql = @"SELECT rb_Modules.ModuleID,
                                    rb_Modules.TabID, 
                                    rb_Modules.ModuleDefID, 
                                    rb_Modules.ModuleOrder, 
                                    rb_Modules.PaneName,
                                    rb_Modules.ModuleTitle, 
                                    rb_GeneralModuleDefinitions.GeneralModDefID 
                                    FROM rb_Modules 
                                    INNER JOIN rb_ModuleDefinitions 
                                    ON rb_Modules.ModuleDefID = rb_ModuleDefinitions.ModuleDefID 
                                    INNER JOIN rb_GeneralModuleDefinitions 
                                    ON rb_ModuleDefinitions.GeneralModDefID = rb_GeneralModuleDefinitions.GeneralModDefID";

                    // Produces a Modules root holding one Module element per row, with seven
                    // attributes and a Settings child of key/value Setting elements. That is the
                    // shape the profile-editing methods query.
                    IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, sql);

                    StringBuilder sb = new StringBuilder();
                    StringWriter sw = new StringWriter(sb);
                    XmlTextWriter xw = new XmlTextWriter(sw);
                    xw.WriteStartDocument();
                    xw.WriteStartElement("Modules");
                    string id = string.Empty;
                    while (reader.Read())
                    {
                        id = GetField(reader["ModuleID"]);
                        xw.WriteStartElement("Module");
                        xw.WriteAttributeString("ModuleID", id);
                        xw.WriteAttributeString("TabID", GetField(reader["TabID"]));
                        xw.WriteAttributeString("ModuleDefID", GetField(reader["ModuleDefID"]));
                        xw.WriteAttributeString("ModuleOrder", GetField(reader["ModuleOrder"]));
                        xw.WriteAttributeString("PaneName", GetField(reader["PaneName"]));
                        xw.WriteAttributeString("ModuleTitle", GetField(reader["ModuleTitle"]));
                        xw.WriteAttributeString("GeneralModDefID", GetField(reader["GeneralModDefID"]));
                        xw.WriteStartElement("Settings");

                        // A second reader is opened for each module while the outer one is still
                        // open, so every module costs one extra settings query.
                        IDataReader settingsReader = GetModuleSettings(id);
                        while (settingsReader.Read())
                        {
                            xw.WriteStartElement("Setting");
                            xw.WriteAttributeString("key", GetField(settingsReader["SettingName"]));
                            xw.WriteAttributeString("value", GetField(settingsReader["SettingValue"]));
                            xw.WriteEndElement();
                        }
                        settingsReader.Close();

                        // The two end calls close Settings and then Module.
                        xw.WriteEndElement();
                        xw.WriteEndElement();

                    }

                    xw.WriteEndElement();

                    reader.Close();
                    // Closing the writer flushes its buffer into sb, so sb.ToString must come
                    // after it. The XML declaration reads encoding utf-16 because a StringWriter
                    // reports that encoding.
                    xw.Close();

                    CreateModuleProfile(uid, sb.ToString());
                }
            }
        }

		/// <summary>
		/// 获取所有用户共用的页签模板
		/// </summary>
		/// <returns></returns>
		private string ExistsTabTemplate()
		{
			// Returns the shared template's XML, or an empty string when there is no 'All User'
			// row. A NULL column also reads as empty, because DBNull's text is empty.
			string profile = "";
			string strSql = "select profileData from rb_tabs_profile where userid='All User'";
			SqlDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSql);
			if (reader.Read())
			{
				profile = reader[0].ToString();
			}
			reader.Close();
			return profile;
		}

		/// <summary>
		/// 获取所有用户共用的模块模板
		/// </summary>
		/// <returns></returns>
		private string ExistsModuleTemplate()
		{
			// Module counterpart of ExistsTabTemplate, with the same empty-string rule for a
			// missing or NULL template.
			string profile = "";
			string strSql = "select profileData from rb_modules_profile where userid='All User'";
			SqlDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strSql);
			if (reader.Read())
			{
				profile = reader[0].ToString();
			}
			reader.Close();
			return profile;
		}

        public override void CloneTabs4Profile(string uid)
        {
            // Tab counterpart of CloneModules4Profile: an existing profile is left untouched, the
            // template is copied when present, and otherwise the XML is built from all rb_Tabs
            // rows with each tab's settings.
            if (!HasTabProfile(uid))
            {
				string profile = ExistsTabTemplate();
				if (profile != "")
				{
					CreateTabProfile(uid, profile);
				}
				else
				{
					string sql = @"SELECT TabID,
									ParentTabID, 
									TabOrder, 
									PortalID, 
									TabName,
									MobileTabName,
									AuthorizedRoles, 
									ShowMobile, 
									TabLayout,
									IsDeploy,
									SystemID
									FROM rb_Tabs";

					IDataReader reader = SqlHelperWrapper.ExecuteReader(CommandType.Text, sql);

					StringBuilder sb = new StringBuilder();
					StringWriter sw = new StringWriter(sb);
					XmlTextWriter xw = new XmlTextWriter(sw);
					xw.WriteStartDocument();
					xw.WriteStartElement("Tabs");
					string id = string.Empty;
					// Each column passes through GetField, so a NULL parent becomes the text
					// "NULL", matching the tabs made by AddTab.
					while (reader.Read())
					{
						id = GetField(reader["TabID"]);
						xw.WriteStartElement("Tab");
						xw.WriteAttributeString("TabID", id);
						xw.WriteAttributeString("ParentTabID", GetField(reader["ParentTabID"]));
						xw.WriteAttributeString("TabOrder", GetField(reader["TabOrder"]));
						xw.WriteAttributeString("PortalID", GetField(reader["PortalID"]));
						xw.WriteAttributeString("TabName", GetField(reader["TabName"]));
						xw.WriteAttributeString("MobileTabName", GetField(reader["MobileTabName"]));
						xw.WriteAttributeString("ShowMobile", GetField(reader["ShowMobile"]));
						xw.WriteAttributeString("TabLayout", GetField(reader["TabLayout"]));
						xw.WriteAttributeString("IsDeploy", GetField(reader["IsDeploy"]));
						xw.WriteAttributeString("SystemID", GetField(reader["SystemID"]));
						xw.WriteStartElement("Settings");

						IDataReader settingsReader = GetTabSettings(id);
						while (settingsReader.Read())
						{
							xw.WriteStartElement("Setting");
							xw.WriteAttributeString("key", GetField(settingsReader["SettingName"]));
							xw.WriteAttributeString("value", GetField(settingsReader["SettingValue"]));
							xw.WriteEndElement();
						}
						settingsReader.Close();

						xw.WriteEndElement();
						xw.WriteEndElement();

					}

					xw.WriteEndElement();

					reader.Close();
					xw.Close();

					CreateTabProfile(uid, sb.ToString());
                }
            }
		}

		/// <summary>
		/// 获取模板
		/// </summary>
		/// <returns></returns>
		public override System.Collections.ArrayList GetTabIDTemplate()
		{
			// Caches the distinct TabIDs of rb_Tabs as strings in query order, using SetCache
			// rather than the Insert used elsewhere.
			ArrayList tabIDs = new ArrayList();
			string key = U8Portal.Caching.CacheKeyManager.BuildCacheKey("Template_TabID");
			if (!CurrentCache.Exists(key))
			{
				string strsql = "SELECT TabID FROM rb_Tabs";
				SqlDataReader myReader = SqlHelperWrapper.ExecuteReader(CommandType.Text, strsql);
				while (myReader.Read())
				{
					if (!tabIDs.Contains(myReader["TabID"].ToString()))
					{
						tabIDs.Add(myReader["TabID"].ToString());
					}
				}
				myReader.Close();

				CurrentCache.SetCache(key, tabIDs);
			}
			else
			{
				tabIDs = (ArrayList)CurrentCache.GetCache(key);
			}
			return tabIDs;
		}      

		/// <summary>
		/// 根据模块编码查找所在的页签TabId
		/// </summary>
		/// <param name="moduleGuid"></param>
		/// <returns></returns>
		public override int GetTabIDByModuleGUID(string moduleGuid)
		{
			// Finds the tab hosting a module definition. Every instance whose GeneralModDefID
			// equals the trimmed, lowercased GUID is taken, and among their TabIDs the last one in
			// document order that no tab names as its ParentTabID wins. Instances on tabs 4 and 9,
			// where tab 4 has child tabs, give 9; no instance gives 1.
			string uid = PortalSettings.CurrentUser.Identity.ID;

			XmlDocument modDoc = new XmlDocument();
			string profile = GetModuleProfile(uid);
			modDoc.LoadXml(profile);
			LogHelper.Logger.Log(LogLevel.Debug, "通过GUID:" + moduleGuid + "获得该模块所在的页签");
			// Lowercasing matches profiles written through Guid.ToString, which uses lowercase
			// digits. Braces in the argument are kept and would prevent any match.
			string exp = moduleGuid.Trim().ToLower();
			string path = "/Modules/Module[@GeneralModDefID='" + exp + "']/@TabID";

			LogHelper.Logger.Log(LogLevel.Debug, "XPath 表达示：" + path);

			XmlNodeList nodes = modDoc.SelectNodes(path);

			string tabProfile = GetTabProfile(uid);

			XmlDocument tabDoc = new XmlDocument();
			tabDoc.LoadXml(tabProfile);
			string tabId = "1";

			foreach (XmlNode node in nodes)
			{
				XmlNodeList list = tabDoc.SelectNodes("/Tabs/Tab[@ParentTabID='" + node.Value + "']");
				if (list.Count == 0)
				{
					tabId = node.Value;
				}
			}

			// int.Parse throws if the chosen TabID is "NULL" or otherwise not a number.
			return int.Parse(tabId);
		}

		/// <summary>
		/// 根据模块编码查找所在的页签TabId
		/// </summary>
		/// <param name="moduleGuid"></param>
		/// <returns></returns>
		public override int GetTabIDByModuleGUID(string uid, string moduleGuid, string connString)
		{
			// Same search, but for an explicit user, with both profiles read from the database
			// named by connString.
			XmlDocument modDoc = new XmlDocument();
			string profile = GetModuleProfile(uid, connString);
			modDoc.LoadXml(profile);
			LogHelper.Logger.Log(LogLevel.Debug, "通过GUID:" + moduleGuid + "获得该模块所在的页签");
			string exp = moduleGuid.Trim().ToLower();
			string path = "/Modules/Module[@GeneralModDefID='" + exp + "']/@TabID";
			LogHelper.Logger.Log(LogLevel.Debug, "XPath 表达示：" + path);
			XmlNodeList nodes = modDoc.SelectNodes(path);

			string tabProfile = GetTabProfile(uid, connString);
			XmlDocument tabDoc = new XmlDocument();
			tabDoc.LoadXml(tabProfile);
			string tabId = "1";
			foreach (XmlNode node in nodes)
			{
				XmlNodeList list = tabDoc.SelectNodes("/Tabs/Tab[@ParentTabID='" + node.Value + "']");
				if (list.Count == 0)
				{
					tabId = node.Value;
				}
			}

			return int.Parse(tabId);
		}
        #endregion 
        #endregion
        #endregion
        #endregion
	}
}
