using System;

namespace MonS3API
{
	public partial class MonS3APIDataProgram : MonS3APIDataBase
	{
		public MonS3APIDataProgram(MonS3APIDataMain parent, byte[] objectGUID) : base(parent, objectGUID)
		{
		}

		// **** Login ****
		public MonS3APILoginInformation GetLoginInformation() 
		{
			_MonS3APIParser parser = _CreateParser("GetLoginInformation");
			parser.Call();
			return (MonS3APILoginInformation)parser.GetByte();
		}

		/// <summary>
		/// parentForm is sent as a 64-bit or 32-bit integer to match the pointer size of the
		/// process.
		/// </summary>
		public string LoginDialog(IntPtr parentForm) 
		{
			_MonS3APIParser parser = _CreateParser("LoginDialog");
			if (Environment.Is64BitProcess)
			    parser.AddInt64(parentForm.ToInt64());
			else
				parser.AddInt(parentForm.ToInt32());
			parser.Call();
			string output = parser.GetStr();
			return output;
		}

		public string TranslatePassword(string Password) 
		{
			_MonS3APIParser parser = _CreateParser("TranslatePassword");
			parser.AddStr(Password);
			parser.Call();
			string output = parser.GetStr();
			return output;
		}

		public bool Login(string Password) 
		{
			_MonS3APIParser parser = _CreateParser("Login");
			parser.AddStr(Password);
			parser.Call();
			bool output = parser.GetBool();
			return output;
		}

		public void Logout() 
		{
			_MonS3APIParser parser = _CreateParser("Logout");
			parser.Call();
		}

		// **** Info ****
		public MonS3APIUserInfo GetUserInfo() 
		{
			// Fields are read in the order the native side writes them. Reordering these reads
			// shifts every later value.
			_MonS3APIParser parser = _CreateParser("GetUserInfo");
			parser.Call();
			string userCode = parser.GetStr();
			int userIdKey = parser.GetInt();
			string userName = parser.GetStr();
			string fullName = parser.GetStr();
			string typUzivatele = parser.GetStr();
			return new MonS3APIUserInfo(userCode, userIdKey, userName, fullName, typUzivatele);          
		}

		public MonS3APIUserRightList GetUserRights() 
		{
			_MonS3APIParser parser = _CreateParser("GetUserRights");
			parser.Call();
			// The count read here sets how many pairs follow, each a list type then a right name.
			// A count of zero gives an empty list.
			uint cnt = parser.GetArray();
			MonS3APIUserRightList output = new MonS3APIUserRightList();
			output.Capacity = (int)cnt;
			for (int i = 0; i < cnt; i++) 
			{
				string uRTypSeznamu = parser.GetStr();
				string uRName = parser.GetStr();
				MonS3APIUserRight uR = new MonS3APIUserRight(uRTypSeznamu, uRName);
				output.Add(uR);
			}
			return output;
		}

		public MonS3APIAgendaList GetListAgend() 
		{
			_MonS3APIParser parser = _CreateParser("GetListAgend");
			parser.Call();
			// Each agenda record is parsed by _ParseAgendaInfo, which has to consume exactly one
			// record for the loop to stay aligned.
			uint cnt = parser.GetArray();
			MonS3APIAgendaList output = new MonS3APIAgendaList();
			output.Capacity = (int)cnt;
			for (int i = 0; i < cnt; i++) 
			{
				MonS3APIAgenda iAgend = _ParseAgendaInfo(parser);
				output.Add(iAgend);
			}
			return output;
		}

		public MonS3APIAgenda GetAgendaInfo(string agendaExt) 
		{
			_MonS3APIParser parser = _CreateParser("GetAgendaInfo");
			parser.AddStr(agendaExt);
			parser.Call();
			return _ParseAgendaInfo(parser);
		}

	}

	/// <summary>
	/// Whether a user is logged in to the session.
	/// </summary>
	public enum MonS3APILoginInformation
	{
		NotLogged,
		Logged
	}

	/// <summary>
	/// The logged-in user, as GetUserInfo reads it.
	/// </summary>
	public class MonS3APIUserInfo
	{
		public readonly string UserCode;
		public readonly int UserIdKey;
		public readonly string UserName;
		public readonly string FullName;
		public readonly string TypUzivatele;

		public MonS3APIUserInfo(string userCode, int userIdKey, string userName, string fullName, string typUzivatele)
		{
			UserCode = userCode;
			UserIdKey = userIdKey;
			UserName = userName;
			FullName = fullName;
			TypUzivatele = typUzivatele;
		}
	}

	/// <summary>
	/// One right of the logged-in user: the list type it applies to and the right's name.
	/// </summary>
	public class MonS3APIUserRight
	{
		public readonly string TypSeznamu;
		public readonly string Name;

		public MonS3APIUserRight(string typSeznamu, string name)
		{
			TypSeznamu = typSeznamu;
			Name = name;
		}
	}

	public class MonS3APIUserRightList : System.Collections.Generic.List<MonS3APIUserRight>
	{
	}
}
