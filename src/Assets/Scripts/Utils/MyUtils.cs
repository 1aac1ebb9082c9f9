/*
 * Static helpers for a Unity game client that uses NGUI. They cover UI tweens, input-format
 * checks, time and number formatting, masking of nicknames, phones and emails, Deflate compression
 * with Base64, parsing of reward strings and skill text, and battlefield queries over troop lists.
 * The troop searches read DFE.instance.teamA or teamB, skip bosses and dead troops, and choose by
 * x position or by distance. FindTroopsAround returns one shared static list, so each call clears
 * the previous result. GetLegalString sets NGUIText.bitmapFont and passes the static scratch
 * fields declared at the end of the class to NGUIText.ParseSymbol.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using Unity.IO.Compression;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public class MyUtils
	{
		/// <summary>
		/// Scales the object to 1.2 and back, and flashes it red and then white, each leg lasting
		/// 0.15 s. The second leg of each effect starts from the first leg's finish callback. The
		/// scale and widget color are reset first so the tweens always start from known values. The
		/// object needs a UIWidget, otherwise GetComponent returns null and the color assignment
		/// throws.
		/// </summary>
		public static void Bob (GameObject go, bool autoFadeout = false)
		{
				go.transform.localScale = Vector3.one;
				
				// Out-back
				TweenScale tScale = TweenScale.Begin (go, 0.15f, Vector3.one * 1.2f);

				// In
				tScale.AddOnFinished (() => {
						tScale = TweenScale.Begin (go, 0.15f, Vector3.one);
				});

				// automatically assign color to the widget
				go.GetComponent <UIWidget> ().color = Color.white;
				
				// Color tween
				TweenColor tColor = TweenColor.Begin (go, 0.15f, Color.red);

				// Chain, tween to default color
				tColor.AddOnFinished (() => {
						tColor = TweenColor.Begin (go, 0.15f, Color.white);
				});
				
				// With autoFadeout, alpha is reset to 1 and then fades to 0 over 2 s after a 3 s
				// delay, so the widget is gone about 5 s after the call.
				if (autoFadeout) {
						go.GetComponent <UIWidget> ().alpha = 1;
						TweenAlpha ta = TweenAlpha.Begin (go, 2, 0);
						ta.delay = 3;
				}
				
		}
	
		public static bool IsEmail (string input)
		{
				string szMatch = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
				return Regex.IsMatch (input, szMatch);
		}
	
		public static bool IsChinesePhone (string input)
		{
				// Exactly 11 digits starting with 1, for example "13800000000".
				string szMatch = @"^1\d{10}$";
				return Regex.IsMatch (input, szMatch);
		}
	
		public static bool IsPhone (string input)
		{
				// Four or more digits only; a plus sign, spaces or dashes make it fail.
				string szMatch = @"^\d{4,}$";
				return Regex.IsMatch (input, szMatch);
		}
	
	    public static bool IsInt(string value)
	    {
	        // The sign is optional and digits are zero or more, so "", "+" and "-" also match.
	        // There is no range check, so "99999999999" passes.
	        return Regex.IsMatch(value, @"^[+-]?\d*$");
	    }
	
		public static string Encrypt (string data)
		{
		return data;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes and writes each hash byte as two hex digits, then lowercases the
		/// whole string, giving 32 characters. ToString("X") yields one digit for small bytes, so
		/// PadLeft restores the zero: 0x0A becomes "A", then "0A", then "0a".
		/// </summary>
		public static string GetMD5(string sDataIn)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytValue, bytHash;
            bytValue = System.Text.Encoding.UTF8.GetBytes(sDataIn);
            bytHash = md5.ComputeHash(bytValue);
            md5.Clear();
            string sTemp = "";
            for (int i = 0; i < bytHash.Length; i++)
            {
                sTemp += bytHash[i].ToString("X").PadLeft(2, '0');
            }
            return sTemp.ToLower();
        }
		
		public static void PlayTweens(UITweener[] tweens) {
			// Each tween is rewound to its start before playing forward, so tweens that already
			// finished run again from the beginning.
			for (int i = 0; i < tweens.Length; i++) {
				UITweener tween = tweens[i];
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}

		public static string GetTimeIntervalString(System.TimeSpan span)
		{
			string result;
         	// Only the largest nonzero unit is reported. For example, 2 days 5 hours gives
         	// "day-before" with 2, and 3 h 20 m gives "hour-min-before" with 3 and 20. Anything
         	// under a minute, including negative spans, falls through to "just-now".
         	if (span.Days > 0)
			 {
				 result = Localization.Format("day-before", span.Days);
			 }
			 else if (span.Hours > 0)
			 {
				 result = Localization.Format("hour-min-before", span.Hours, span.Minutes);
			 }
        	 else if (span.Minutes > 0)
			 {
				 result = Localization.Format("min-before", span.Minutes);
			 }
			 else{
				 result = Localization.Get("just-now");
			 }
			 return result;
		}
		
		/// <summary>
		/// 时分秒
		/// </summary>
		public static string FormatTimeSpan(System.TimeSpan span)
		{
			// Hours come from TotalHours, so they are not capped at 24. Minutes and seconds are
			// the span's components padded to two digits. For example, 1 day 2 h 3 m 4 s gives
			// "26:03:04".
			return string.Format("{0}:{1:d2}:{2:d2}", Mathf.FloorToInt((float)span.TotalHours), 
														Mathf.FloorToInt((float)span.Minutes), 
														Mathf.FloorToInt((float)span.Seconds));
		}
		
		public static string FormatTime(float time)
        {   

			// Splits the seconds into days, hours, minutes and seconds by successive subtraction,
			// then shows only the two largest units. For example, 90061 becomes 1 day, remainder
			// 3661, 1 h, remainder 61, 1 min, 1 s, which gives "day-hour" with 1 and 1. The final
			// floor drops fractions of a second.
			var days = Mathf.FloorToInt((time)/(24*3600));
			time = time - 24*3600*days;
			var h = Mathf.FloorToInt(time/(3600));
			time = time - 3600*h;
			var min = Mathf.FloorToInt(time/(60));
			time = time - 60*min;
			var s = Mathf.FloorToInt(time);
			
			if (days > 0) {
				return string.Format(Localization.Get("day-hour"), days, h);
			}
			else if (h > 0) {
				return string.Format(Localization.Get("hour-minute"), h, min);
			}else if (min > 0) {
				return string.Format(Localization.Get("minute-second"), min, s);
			}else {
				return string.Format(Localization.Get("second"), s);
			}
			
        }
		
		public static string GetGuildPermissionString(GuildMember.Permission permission)
		{
			// The key ends in the enum's integer value, for example "guild-permission-2".
			return Localization.Get (string.Format ("guild-permission-{0}", (int)permission));
		}
		
		public static int CompareDateString(string lDate, string rDate)
		{
			// DateTime.Parse uses the current culture and throws FormatException for unparsable
			// input.
			var l = System.DateTime.Parse(lDate);
			var r = System.DateTime.Parse(rDate);
			if (l < r)
			{
				return -1;
			}
			else if (l > r)
			{
				return 1;
			}
			else {
				return 0;
			}
		}

		public static Troop FindFirstTroopInRange(bool isLeft, Troop origin, float range)
		{
			// Only the frontmost troop from FindFirstTroop is tested, so null is returned when
			// that troop is out of range, even if another troop is inside it. Distance is compared
			// squared against range squared, which avoids a square root.
			Troop troop = FindFirstTroop(isLeft);
			if (troop == null)
			{
				return null;
			}

			if ((origin._x - troop._x) * (origin._x - troop._x) +
				(origin._y - troop._y) * (origin._y - troop._y) <= range * range)
			{
				return troop;
			}

			return null;
		}

		/// <summary>
		/// Shared result buffer for FindTroopsAround; its contents are replaced on every call.
		/// </summary>
		private static List<Troop> _temp_troop_list = new List<Troop>();

		public static Troop FindFirstTroopInRangeOutRangeOld(bool isLeft, Troop origin, float range, Attack attack, float innerR)
		{
			Troop troop = null;
			List<Troop> teams = isLeft ? DFE.instance.teamA : DFE.instance.teamB;

			// Despite the names, these hold squared radii. Candidates must be within range of
			// origin and at least innerR from the attack point. For example, with range 3 and
			// innerR 1, a troop 2 from origin but 0.5 from the attack is skipped because 0.25 < 1.
			float sqrtRange = range * range;
			float sqrtInnerR = innerR * innerR;
			if (isLeft)
			{
				float minRight = float.MinValue;
				for (int i = 0; i < teams.Count; i++)
				{
					Troop _troop = teams[i];
					if (_troop.isBoss || !_troop.isAlive) continue;

					float distOrigin = (origin._x - _troop._x) * (origin._x - _troop._x) +
										(origin._y - _troop._y)*(origin._y - _troop._y);
					float dist = (attack._x - _troop._x) * (attack._x - _troop._x) +
								 (attack._y - _troop._y) * (attack._y - _troop._y);
					if (sqrtRange < distOrigin || dist < sqrtInnerR)
						continue;

					// For the left team the candidate with the largest x wins. The strict
					// comparison keeps the earlier troop in list order on ties.
					if (_troop._x > minRight)
					{
						minRight = _troop._x;
						troop = _troop;
					}
				}
			}
			else
			{
				float maxLeft = float.MaxValue;
				for (int i = 0; i < teams.Count; i++)
				{
					Troop _troop = teams[i];
					if (_troop.isBoss || !_troop.isAlive) continue;

					float distOrigin = (origin._x - _troop._x) * (origin._x - _troop._x) +
										(origin._y - _troop._y)*(origin._y - _troop._y);
					float dist = (attack._x - _troop._x) * (attack._x - _troop._x) +
								 (attack._y - _troop._y) * (attack._y - _troop._y);
					if (sqrtRange < distOrigin || dist < sqrtInnerR)
						continue;

					// For the right team the candidate with the smallest x wins, mirroring the
					// left-team branch.
					if (_troop._x < maxLeft)
					{
						maxLeft = _troop._x;
						troop = _troop;
					}
				}
			}

			return troop;
		}

		public static Troop FindFirstTroopInRangeOutRange(bool isLeft, Troop origin, float range, Attack attack, float innerR)
		{
			// Delegates unchanged to the implementation above.
			return FindFirstTroopInRangeOutRangeOld(isLeft, origin, range, attack, innerR);
		}
		
		// @direction, x轴方向
		public static Troop FindFrontTroop(bool isLeft, Attack attack, Vector3 direction, float range)
		{
			List<Troop> teams = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
			// Vector3 is a struct, so normalizing here does not change the caller's vector.
			direction.Normalize();
			Vector3 testDir = Vector3.zero;
			for (int i = 0; i < teams.Count; i++)
			{
				Troop testTroop = teams[i];
				if (testTroop.isBoss || !testTroop.isAlive) continue;
				// This is a cheap Manhattan box test (|dx| + |dy| <= range) done before the
				// direction check; z is not part of it.
				if (Mathf.Abs(attack._x - testTroop._x) + Mathf.Abs(attack._y - testTroop._y) > range) continue;

				testDir.x = testTroop._x - attack._x;
				testDir.y = testTroop._y - attack._y;
				// z is included in the direction, so a height difference can push the dot product
				// below the threshold.
				testDir.z = testTroop.z - attack.z;
				testDir.Normalize();
				float dot = Vector3.Dot(testDir, direction);
				// A dot product above 0.99 means the troop lies within about 8 degrees of the
				// direction. The first such troop in list order is returned, not the nearest one.
				// A troop at the exact attack position normalizes to the zero vector, gets a dot
				// of 0, and is never picked.
				if (dot > 0.99f)
				{
					return testTroop;
				}
			}
			return null;
		}

		public static Troop FindFirstTroop(bool isLeft)
		{
			Troop troop = null;
			List<Troop> teams = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
			// The starting values float.MinValue and float.MaxValue let the first valid troop be
			// accepted. With no alive, non-boss troops the result stays null. The left team yields
			// its largest x and the right team its smallest x.
			if (isLeft)
			{
				float minRight = float.MinValue;
				for (int i = 0; i < teams.Count; i++)
				{
					Troop _troop = teams[i];
					if (_troop.isBoss || !_troop.isAlive) continue;

					if (_troop._x > minRight)
					{
						minRight = _troop._x;
						troop = _troop;
					}
				}
			}
			else
			{
				float maxLeft = float.MaxValue;
				for (int i = 0; i < teams.Count; i++)
				{
					Troop _troop = teams[i];
					if (_troop.isBoss || !_troop.isAlive) continue;

					if (_troop._x < maxLeft)
					{
						maxLeft = _troop._x;
						troop = _troop;
					}
				}
			}

			return troop;
		}

		public static string CompressStringToBase64String(string str)
		{
			// The pipeline is UTF-8 bytes, then raw Deflate without a gzip or zlib header, then
			// Base64. DecompressStringFromBase64String reverses it exactly.
			return System.Convert.ToBase64String(CompressString(str));
		}

		public static string DecompressStringFromBase64String(string base64Str)
		{
			return DecompressString(System.Convert.FromBase64String(base64Str));
		}

		public static byte[] CompressString(string str)
		{
			return CompressBytes(System.Text.Encoding.UTF8.GetBytes(str));
		}

		public static byte[] CompressBytes(byte[] str)
		{
			Stream stream = new MemoryStream(str);
			stream.Position = 0;
			MemoryStream outStream = new MemoryStream();
			// leaveOpen is true so outStream survives disposal of the DeflateStream. The using
			// block must close before ToArray, because disposal flushes the final compressed block
			// and reading earlier would yield truncated data.
			using (DeflateStream gs = new DeflateStream(outStream, CompressionMode.Compress, true))
			{
				byte[] bytes = new byte[1024];
				int n;	
				// Copies the input in 1024-byte chunks until Read returns 0.
				while ((n = stream.Read(bytes, 0, bytes.Length)) > 0)
				{
					gs.Write(bytes, 0, n);
				}
			}
			
			return outStream.ToArray();
		}
		
		public static string DecompressString(byte[] str)
		{
			return System.Text.Encoding.UTF8.GetString(DecompressBytes(str));
		}

		public static byte[] DecompressBytes(byte[] str)
		{
			Stream stream = new MemoryStream(str);
			stream.Position = 0;
			MemoryStream outStream = new MemoryStream();
			// Reads the decompressed output in 1024-byte chunks until Read returns 0. Corrupt
			// input makes Read throw, which propagates to the caller.
			using (DeflateStream gs = new DeflateStream(stream, CompressionMode.Decompress, true))
			{
				byte[] bytes = new byte[1024];
				int n;	
				while ((n = gs.Read(bytes, 0, bytes.Length)) > 0)
				{
					outStream.Write(bytes, 0, n);
				}
			}
			
			return outStream.ToArray();
		}

		public static List<Troop> FindTroopsAround(bool isLeft, float centerX, float centerY, float rangeX, float rangeY)
		{
			_temp_troop_list.Clear();
			List<Troop> teams = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
			
			// rangeX and rangeY are full widths, so the box reaches half of each around the
			// center. The bounds are strict, so with center (0,0) and rangeX 4, x must lie in (-2,
			// 2) and a troop exactly at 2 is excluded.
			var outLeft = centerX - 0.5f * rangeX;
			var outRight = centerX + 0.5f * rangeX;
			var outUp = centerY + 0.5f * rangeY;
			var outDown = centerY - 0.5f * rangeY;
			
			for (int i = 0; i < teams.Count; i++)
			{
				Troop _troop = teams[i];
				if (_troop.isBoss || !_troop.isAlive) continue;

				if (_troop._x > outLeft && _troop._x < outRight && _troop._y > outDown && _troop._y < outUp)
				{
					_temp_troop_list.Add(_troop);
				}
			}
			
			// The returned list is the shared _temp_troop_list. Copy it if it must survive another
			// call to this method.
			return _temp_troop_list;
		}
		
		
		/// <summary>
		/// reColor matches six-hex-digit color tags such as "[ff8800]". reShort matches one-letter
		/// tags such as "[b]". reIcon matches parenthesized icon names such as "(money)". All three
		/// ignore case.
		/// </summary>
		static Regex reColor = new Regex(@"\[[0123456789abcdef]{6}\]",RegexOptions.IgnoreCase);
		static Regex reShort = new Regex(@"\[[biudm]\]",RegexOptions.IgnoreCase);
		static Regex reIcon = new Regex(@"\((v|g|c|dgold|dexp|exp|income|money|population|score|chip|sig|gly|send|dust|e|chip2)\)",RegexOptions.IgnoreCase);

		#region task bbcode parse
		
		//优先检测是否存在颜色|特殊字符|图标
		public static bool CheckBBCode(string data){
			// True as soon as any one of the three patterns occurs anywhere in the text.
			if(reColor.IsMatch(data) || reShort.IsMatch(data) || reIcon.IsMatch(data)){
				return true;
			}
			return false;
		}
		
		//未匹配的剔除
		public static string ClearSuspectedBBCode(string data){
			// Removes every span from '[' to the next ']', brackets included, and keeps all other
			// characters. A '[' inside an open span is ignored. If the last '[' is never closed,
			// the rest from that '[' is kept. For example, "a[b]c[d" gives "ac[d", and "a[[b]c"
			// gives "ac".
			StringBuilder sb = new StringBuilder();
			int idx = 0;
			bool istag = false;
			char[] chars = data.ToCharArray();
			for(int i = 0; i < chars.Length; i++){
				var c = chars[i];
				if(istag){
					if(c == ']'){
						idx = i;
						istag = false;
						continue;
					}
				}else if(c == '['){
					idx = i;
					istag = true;
				}else{
					sb.Append(c);
				}

			}
			if(istag){
				sb.Append(data.Substring (idx));
			}
			return sb.ToString ();
		}
		#endregion

		/// <summary>
		/// Twelve Roman numeral characters, indexed from 0 for the numbers 1 through 12.
		/// </summary>
		static string[] _roman_alpha = new string[]{ "Ⅰ", "Ⅱ", "Ⅲ", "Ⅳ", "Ⅴ", "Ⅵ",  
		"Ⅶ", "Ⅷ", "Ⅸ", "Ⅹ", "Ⅺ", "Ⅻ"
	};

	public static void ListRandom(List<int> myList)
	{
		// Shuffles in place by swapping each position with an index drawn from UnityEngine.Random,
		// so results follow Unity's global random state.
		for(int i=0;i<myList.Count;i++)
		{
			int random=UnityEngine.Random.Range(0,myList.Count-1);
			int t=myList[i];
			myList[i]=myList[random];
			myList[random]=t;
		}
	}
	
	/// <summary>
	/// 阿拉伯数字数转换成罗马数
	/// </summary>
	public static string Arabit2Roman(int num) {
		// Numbers outside 1..12 return "?" instead of indexing out of range.
		if (num < 1 || num > _roman_alpha.Length) {
			return "?";
		}
		return _roman_alpha[num - 1];
	}
	
	//NAME格式化
	public static string NicknameFormat(string nickname) {
		// Null or empty input gives an empty string. Otherwise line feeds and carriage returns are
		// removed so the name stays on one line.
		if (string.IsNullOrEmpty(nickname)) {
			return string.Empty;
		}
			
		string format_value = nickname.Replace("\n", string.Empty);
		format_value = format_value.Replace("\r", string.Empty);
		return format_value;
	}
	
	//NAME隐藏
	public static string NicknameHide(string nickname) {
		// Keeps the first and last characters around four asterisks. For example, "Tom" gives
		// "T****m", "A" gives "A****", and an empty name gives "****".
		string str_head = nickname.Length > 0 ? nickname.Substring(0, 1) : string.Empty;
		string str_foot = nickname.Length > 1 ? nickname.Substring(nickname.Length-1) : string.Empty;
		return string.Format("{0}****{1}", str_head, str_foot);
	}
	
	// 得到格式化的品级
	//1.白色 #FFFFFF
	//2.绿 #49B449
	//3.蓝色 #51F8FF
	//4.紫 #B483E1
	//5.橙 #FFBD2B
	public static string[] quality_colors = new string[]{"[FFFFFF]","[49B449]","[51F8FF]","[B483E1]","[FFBD2B]"};
	public static string GetQualityDisplay(int level) {
		// level is 1-based. quality_colors[level-1] is evaluated as a format argument, so a level
		// outside 1..5 throws IndexOutOfRangeException. The returned text is the localized
		// "item_quality_" + level entry.
		string quality_str = string.Format("{2}", Localization.Get("item_quality"), quality_colors[level-1], Localization.Get("item_quality_" + level));
		return quality_str;
	}

	public static float GetNoErrorFloatDisplay(float f) {
		// 进位到整数
		var uint_up = Mathf.CeilToInt(f);
		var uint_down = Mathf.FloorToInt(f);
		// Values within 0.0001 of an integer snap to it, which hides float noise such as 2.99995
		// becoming 3. Other values round to two decimals, so 1.234 gives 1.23.
		if (uint_up - f < 0.0001f) {
			return  uint_up;
		}
		
		if (f - uint_down < 0.0001f) {
			return uint_down;
		}

		f = Mathf.Round(f * 100)/100;
		
		return f;
	}
		
	public static long Sec2Tick(float secs){
		// Converts to 100-nanosecond ticks, as used by DateTime and TimeSpan: 1.5 s gives
		// 15,000,000.
		return (long)(secs * 1000 * 10000);
	}
	
	public static Color GetColorFromCode(string colorCode){
		var c = Color.black;
		// Reads the first six characters as RRGGBB. Shorter input returns black. All three
		// components are parsed before any is assigned, so any parse failure also leaves pure
		// black. For example, "#FF0000" fails on "#F". Alpha stays 1.
		if(colorCode.Length < 6){
			return c;
		}
		string sr = colorCode.Substring(0, 2);
		string sg = colorCode.Substring(2, 2);
		string sb = colorCode.Substring(4, 2);
		try{
			int r = int.Parse(sr, System.Globalization.NumberStyles.HexNumber);
			int g = int.Parse(sg, System.Globalization.NumberStyles.HexNumber);
			int b = int.Parse(sb, System.Globalization.NumberStyles.HexNumber);
			c.r = Mathf.Clamp(r / 255.0f, 0.0f, 1.0f);
			c.g = Mathf.Clamp(g / 255.0f, 0.0f, 1.0f);
			c.b = Mathf.Clamp(b / 255.0f, 0.0f, 1.0f);
		}catch{
			
		}
		return c;
	}

	public static Color GetColor(int r, int g, int b, int a = 255)
	{
		// Maps 0–255 channel values to 0–1 without clamping, so values above 255 give components
		// above 1.
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}
	
	//处理手机号中间打码(少于6位 返回'***********')
	public static string HidePhoneString(string phone) {
		// For example, "13812345678" gives "138*****678". Input shorter than 6 characters gets a
		// fixed mask instead.
		if (phone.Length < 6) {
			return "***********";
		}
		
		return phone.Substring(0,3) + "*****" + phone.Substring(phone.Length-3);
	}

	//处理邮箱地址打码(a***@g.e)
	public static string HideEmailString(string email) {
		int at_index = email.IndexOf('@');
		if (at_index < 0) {
			return "****@*.*";	
		}

		if (at_index < 2) {
			return "****" + email.Substring(at_index);	
		}

		if (at_index < 4) {
			return email.Substring(0,1) + "****" + email.Substring(at_index);
		}

		return email.Substring(0,2) + "****" + email.Substring(at_index-2);
	}
	
	public static string GetCountrySprite(string countryName, INGUIAtlas atlas)
	{
		// Only two-letter codes other than "zz" are kept, lowercased. Empty, longer or "zz" names
		// become "unknow".
		if (string.IsNullOrEmpty(countryName)) {
			countryName = "unknow";	
		}
		else {
			countryName = countryName.ToLower();
			if (countryName.Equals("zz") || countryName.Length > 2) {
				countryName = "unknow";
			}
		}
		
		// 检测图集是否包含国家图标
		if (atlas != null && atlas.GetSprite(countryName+"_32") == null) {
			countryName = "unknow";
		}
		
		return countryName + "_32";
	}
	
	//超过10分钟显示时间，小于10分钟不显示时间
	//否则根据时间返回情况
	public static string CheckTimeInfo(System.DateTime checkTime, System.DateTime baseTime) {
		// Returns null unless checkTime is at least 10 minutes after baseTime. The year and day
		// comparisons that pick the format use the server's Now, not baseTime, and HH is a 24-hour
		// clock.
		if (baseTime >= checkTime) {
			 return null;
		}
		
		var sub_total = (checkTime - baseTime).TotalMinutes;
		if (sub_total < 10) {
			return null;
		}
			
		//year
		var now_time = Singleton<ServerData>.Instance.Now;
		if (checkTime.Year != now_time.Year) {
			return checkTime.ToString("yyyy-MM-dd HH:mm");
		}
		
		//今年其他天
		if (checkTime.DayOfYear != now_time.DayOfYear) {
			return checkTime.ToString("MM-dd HH:mm");
		}
		
		//日期相同
		return checkTime.ToString("HH:mm");
	}

	public static bool isGlyphsToHeavy(int antiType) {
		// 5 and 6 are in both this set and the one in isGlyphsToLite; 1 and 2 appear only here.
		if (antiType == 1 || antiType == 2 || antiType == 5 || antiType == 6) {
            return true;
        }

        return false;
	}

	public static bool isGlyphsToLite(int antiType) {
		// 3 and 4 appear only here; 5 and 6 also count as heavy.
		if (antiType == 3 || antiType == 4 || antiType == 5 || antiType == 6) {
            return true;
        }

        return false;
	}

	/*
	 字符串分解
	 数据格式 type|num
	 */
	public static string GetResourceDisplay(string data) {
		string result = data;
		// Only the first '|' splits the string. "item12|5" looks up item 12 and gives "(<its
		// font>)5", "gold|100" gives "(gold)100", and input without '|' is returned unchanged. A
		// non-numeric id after "item" makes int.Parse throw.
		if (data.Contains("|")) {
			int index = data.IndexOf("|");
			string type = data.Substring(0, index);
			string num = data.Substring(index+1);
			if (type.StartsWith("item")) {
				var itemId = int.Parse(type.Replace("item", string.Empty));
                var itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(itemId);
                type = itemProperty.font;
			}
			
			result = string.Format("({0}){1}", type, num);
		}
		return result;
	}
	
	//获得兵种等级边框
	public static string GetTroopFrame(int glyphsLv) {
		// Frames step up every 5 levels from 10 to 30. Levels 1–9 use frame 2, and 0 or negative
		// use frame 1.
		if (glyphsLv >= 30) {
			return "icon_frame_s_7";
		}
		else if (glyphsLv >= 25) {
			return "icon_frame_s_6";
		}
		else if (glyphsLv >= 20) {
			return "icon_frame_s_5";
		}
		else if (glyphsLv >= 15) {
			return "icon_frame_s_4";
		}
		else if (glyphsLv >= 10) {
			return "icon_frame_s_3";
		}
		else if (glyphsLv >= 1) {
			return "icon_frame_s_2";
		}
		else {
			return "icon_frame_s_1";
		}
	}
	
	public static void MoveAway(MonoBehaviour unused) {
		// Deactivates the whole GameObject the component sits on, not just the component.
		unused.gameObject.SetActive(false);
	}

		// 从字库中去除不存在的图形
		public static string GetLegalString(string value, INGUIFont font, bool banNoGlyph = true, string exceptChars = "")
		{
			// Each character of the result is either kept or replaced. Characters listed in
			// exceptChars are kept verbatim. Line feeds and other control characters are dropped.
			// NGUI markup tags and font symbols each collapse to a single '*'. When banNoGlyph is
			// set, characters the font cannot draw also become '*'. Null or empty value, or a null
			// font, yields an empty string.
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			
			if (font == null)
			{
				return string.Empty;
			}
			
			var legal = value;
			// This assignment is global NGUIText state, and ParseSymbol and GetGlyph below read
			// it. It stays set after the method returns.
			NGUIText.bitmapFont = font;
			int length = legal.Length;
	        string result = string.Empty;
			for (int i = 0; i < length; ++i)
	        {
				var ch = legal[i];
	            if (exceptChars.Contains(ch.ToString())) {
	            	result += ch;
	            	continue;
	            }

	            if (ch == '\n') continue; // 不考虑多行
	            if (ch < ' ') continue; // 不考虑绘制
		
	            // On a match ParseSymbol moves i past the tag, and the loop's ++i would then skip
	            // the following character. Stepping back by one makes the next iteration start
	            // right after the tag.
	            if (NGUIText.ParseSymbol(legal, ref i, _temp_colors, _temp_premultiply,
					ref _temp_sub, ref _temp_bold, ref _temp_italic, ref _temp_underline, ref _temp_strike, ref _temp_ignoreColor))
	            {
					--i;// 被转移后，回退一个index
					result += '*';	
	            }
	            else
	            {
					// See if there is a symbol matching this text
		            var symbol = NGUIText.GetSymbol(legal, i, length);
	
		            // Symbol found -- use it
		            if (symbol != null)
		            {
						// A symbol covers symbol.length characters. Jumping to its last character
						// lets the loop's ++i land just after it, so the whole sequence becomes
						// one '*'.
						i += symbol.length - 1; // 添加*覆盖的文字个数
						result += '*';
		            }
		            else // 不包含符号c
		            {
						if (banNoGlyph)
						{
	                		NGUIText.GlyphInfo glyph = NGUIText.GetGlyph(ch, 65, 1);
							// A null glyph means the current bitmap font has no drawing for this
							// character.
							if (glyph == null)
							{// 无法处理的
								result += '*';
								continue;	                    
							}
						}

	                	result += ch;
		            }
	            }
			}
			
			return result;
		}
		
		public static float GetFloatFormat(float value, int decimalNum) {
			if (decimalNum <= 0) {
				// For example, (1.23456, 3) becomes RoundToInt(1234.56) = 1235, divided by 1000,
				// giving 1.235. A decimalNum of 0 or less rounds to a whole number.
				return Mathf.RoundToInt(value);
			}
			
			var decimal_tempt = Mathf.Pow(10, decimalNum);
			return Mathf.RoundToInt(value * decimal_tempt)/decimal_tempt;
		}
		
		//获取单个技能描述
		public static string GetEffectDesc(HeroSkillBase.SkillType type, float value, string targetString, string targetColorCode="", string valueColorCode="") {
			return _getEffectDesc(type, value, targetString, targetColorCode, valueColorCode, false);
		}
		
		public static string GetDetailEffectDesc(HeroSkillBase.SkillType type, float value, string targetString, string targetColorCode="", string valueColorCode="") {
			return _getEffectDesc(type, value, targetString, targetColorCode, valueColorCode, true);
		}
		
		static string _getEffectDesc(HeroSkillBase.SkillType type, float value, string targetString, string targetColorCode, string valueColorCode, bool isDetail)
		{
			var frame_key = string.Empty;
			var targetDesc = string.Empty;
			
			var valueDesc = string.Empty;
			// Types stored as fractions are multiplied by 100 before being shown as a percent:
			// Multiply_HP with 0.125 gives "12.5%". Types already in percent are shown as is:
			// Increase_Critical with 5 gives "5%". A type not listed leaves frame_key empty.
			switch (type)
			{
				case HeroSkillBase.SkillType.Increase_HP:
				case HeroSkillBase.SkillType.Increase_ATK_To_Lite:
				case HeroSkillBase.SkillType.Increase_ATK_To_Heavy:
				case HeroSkillBase.SkillType.Increase_ATK_Range:
				case HeroSkillBase.SkillType.Increase_Move_Speed:
				case HeroSkillBase.SkillType.Increase_Income:
				case HeroSkillBase.SkillType.Decrease_Cost:
				case HeroSkillBase.SkillType.Decrease_Population:
				case HeroSkillBase.SkillType.Heal:
				case HeroSkillBase.SkillType.Decrease_Hurt_Value:
				case HeroSkillBase.SkillType.Increase_Damage_Lite_Value:
				case HeroSkillBase.SkillType.Increase_Damage_Heavy_Value:
				case HeroSkillBase.SkillType.Increase_ATK:
				case HeroSkillBase.SkillType.Increase_Armor:
					frame_key = string.Format("skill_des_{0}", (int)type);
					valueDesc = string.Format("{0}", GetFloatFormat(value, 3));
					break;
					
				case HeroSkillBase.SkillType.Increase_ATK_Speed:
					frame_key = "skill_des_206";
					valueDesc = string.Format("{0}", GetFloatFormat(value, 3));
					break;
					
				case HeroSkillBase.SkillType.Increase_Critical:
					frame_key = string.Format("skill_des_{0}", (int)type);
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 3));
					break;
					
				case HeroSkillBase.SkillType.Increase_Damage_Value:
					frame_key = string.Format("skill_des_{0}", (int)type);
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
					
				case HeroSkillBase.SkillType.Multiply_HP:
					frame_key = "skill_des_101";
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
					
				case HeroSkillBase.SkillType.Multiply_ATK_To_Lite:
					frame_key = "skill_des_102";
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
					
				case HeroSkillBase.SkillType.Multiply_ATK_To_Heavy:
					frame_key = "skill_des_103";
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
					
				case HeroSkillBase.SkillType.Multiply_Move_Speed:
					frame_key = "skill_des_106";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 3));
					break;
					
				case HeroSkillBase.SkillType.Multiply_ATK_Range:
					frame_key = "skill_des_104";
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
					
				case HeroSkillBase.SkillType.Multiply_ATK_Speed:
					frame_key = "skill_des_105";
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
					
				case HeroSkillBase.SkillType.Increase_Damage_To_Hero:
					frame_key = "skill_des_207";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;
					
				case HeroSkillBase.SkillType.Decrease_Damage_To_Hero:
					frame_key = "skill_des_208";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;
					
				case HeroSkillBase.SkillType.Increase_Dodge:
					frame_key = "skill_des_118";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;
					
				case HeroSkillBase.SkillType.Increase_Hit:
					frame_key = "skill_des_119";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;
					
				case HeroSkillBase.SkillType.Increase_Anti_Cri:
					frame_key = "skill_des_120";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;
				
				case HeroSkillBase.SkillType.Increase_Anti_Cri_Damage:
					frame_key = "skill_des_121";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;
					
				case HeroSkillBase.SkillType.Splash_Damage:
					frame_key = "skill_des_601";
					valueDesc = string.Format("{0}%", GetFloatFormat(value, 2));
					break;

				case HeroSkillBase.SkillType.Enhance_SP:
					frame_key = "skill_des_122";
					valueDesc = string.Format("{0}%", GetFloatFormat(value * 100, 2));
					break;
			}
			
			if (isDetail) {
				// Switches to the detailed text, for example "skill_des_101" to
				// "skill_detail_des_101".
				frame_key = frame_key.Replace("skill_des", "skill_detail_des");
			}
			
			//全部类型
			if (targetString.Equals("all")) {
				targetDesc = Localization.Get("skill_target_all");
			}
			else if (targetString.Equals("hero")) {
				targetDesc = Localization.Get("skill_target_hero");
			}
			else if (targetString.Contains("anti")) {
       			// "anti3" yields 3, which selects the "anti-type-3" name inside the
       			// "skill_target_anti_type" text. Non-numeric leftovers make int.Parse throw.
       			string value_string = targetString.Replace("anti", string.Empty);
        		var ant_value = int.Parse(value_string);
				targetDesc = Localization.Format("skill_target_anti_type", Localization.Get(string.Format("anti-type-{0}", ant_value)));
			}
			else {
				targetDesc = "  ";
			}
			
			// Color codes wrap the text in NGUI color markup [rrggbb]...[-]. An empty code leaves
			// the text plain.
			targetDesc = string.IsNullOrEmpty(targetColorCode) ? targetDesc : string.Format("[{0}]{1}[-]", targetColorCode, targetDesc); 
			valueDesc = string.IsNullOrEmpty(valueColorCode) ? valueDesc : string.Format("[{0}]{1}[-]", valueColorCode, valueDesc); 
			var desc = Localization.Format(frame_key, targetDesc, valueDesc);
			return desc;
		}

		//返回兵种集合
		public static List<ObscuredInt> GetEffectTargetList(string target) {
			if (target.Equals("all")) {
				// The Grid collection is returned itself, so changes the caller makes to it act on
				// that collection.
				return Grid.troopAll;
			}
			
			if (target.Equals("hero")) {
				return Grid.heroAll;
			}
			
			if (target.Contains("anti")) {
        		var value_string = target.Replace("anti", string.Empty);
        		var ant_value = int.Parse(value_string);
        		// "antiN" indexes antiTypeAll from 1, so "anti1" selects element 0. A bad number
        		// throws here, because this branch is outside the try.
        		return Grid.antiTypeAll[ant_value-1];
        	}
        	
        	//任意整型数据
        	try{
	        	List<ObscuredInt> nums = new List<ObscuredInt>();
	        	// Any other target is parsed by DataParser as an int array, and each value is
	        	// wrapped as an ObscuredInt. If parsing fails, null is returned.
	        	var numArray = DataParser.DeserializeObject<int[]>(target);
	        	foreach (var num in numArray)
	        	{
	        		nums.Add((ObscuredInt)num);
	        	}
	        	return nums;
        	}catch{
        		
        	}
        	return null;
		}

	/// <summary>
	/// 查找ui root下直属的节点
	/// </summary>
	public static Transform FindUIRootNode(Transform root, Transform fromTrans) {
		Transform child = fromTrans;
		// Climbs from fromTrans until the parent is root and returns that direct child of root. If
		// root is not an ancestor, the climb ends at the topmost transform, which is returned
		// instead.
		while (child.parent != null)
		{
			if (child.parent == root)
			{
				break;
			}
			child = child.parent;
		}

		return child;
	}
	
	/// <summary>
	/// 判断当前最上层UI根节点名字
	/// </summary>
	public static bool IsTopView(string rootName) {
		// An open popup takes precedence, so only the top of the popup stack is compared, and the
		// current page is checked only when no popup is open.
		if (MyPage.root.popups.Count > 0) {
			var namePage = MyPage.root.popups.Peek();
			return namePage.name.Equals(rootName);
		}
		
		if (MyPage.root.currentPage != null) {
			return MyPage.root.currentPage.name.Equals(rootName);
		}
		
		return false;
        }
		
		//将字符串切分返回
		//1|100#3|5
		//key|value
        public static Dictionary<string, int> GetRewardDic(string data) {
        	Dictionary<string, int> result = new Dictionary<string, int>();
        	
        	// For example, "1|100#3|5#1|20" gives {"1": 120, "3": 5}. Segments without '|' are
        	// skipped, repeated keys are summed, parts after a second '|' are ignored, and a
        	// non-numeric value adds 0 because TryParse outputs 0 on failure.
        	string[] arr = data.Split('#');
        	foreach (string s in arr) {
        		if (!s.Contains("|")) {
        			continue;
        		}
 
        		string[] ss = s.Split('|');
				var type = ss[0];
				int value;
				int.TryParse(ss[1], out value);                
                if (result.ContainsKey(type)) {
                    result[type] = result[type] + value;
                }
                else {
                    result[type] = value;
                }
        	}
        	
        	return result;
        }
        
        public static int FloatToFixed(float v)
        {
            // Fixed point with three decimals, rounding up: 0.5 gives 500, 1.2341 gives 1235, and
            // -1.2341 gives -1234. FixedToFloat divides by 1000 to reverse it.
            return Mathf.CeilToInt(v * 1000);
        }
        
        public static float FixedToFloat(int v)
        {
            return (float)v / 1000;
        }
        
        public static string AdjustExpireFormat(System.DateTime expire)
        {
            // The expiry DateTime is passed as the single argument of the "balance-tweak-hint"
            // text.
            return Localization.Format("balance-tweak-hint", expire);
        }
        public static string GetVersionText()
	{
		// The result is the bundle version plus a space, then a suffix. The test channel adds the
		// localized test-mode label and the commit. Chinese builds add a fixed label for known
		// channels and otherwise the channel name plus "版". Other builds add nothing after the
		// space.
		string ret = BuildSettings.instance.BundleVersion;
		ret += " ";
		if (BuildSettings.instance.Channel == "test")
		{
			ret += Localization.Get("test-mode") +" "+ BuildSettings.instance.Commit;
		}
		else if (BuildSettings.instance.IsChinese)
		{
			if(BuildSettings.instance.Channel == "elvivia"){
				ret += "官方版";
			}else if (BuildSettings.instance.Channel == "baidu")
			{
				ret += "百度版";
			}
			else if (BuildSettings.instance.Channel == "qq")
			{
				ret += "腾讯版";
			}
			else if (BuildSettings.instance.Channel == "xiaomi")
			{
				ret += "小米版";
			}
			else if (BuildSettings.instance.Channel == "haoyou")
			{
				ret += "好游快爆版";
			}
			else if (BuildSettings.instance.Channel == "maowan")
			{
				ret += "猫玩版";
			}
			else if (BuildSettings.instance.Channel == "oppo")
			{
				ret += "OP版";
			}
			else
			{
				ret += BuildSettings.instance.Channel + "版";
			}
		}

		return ret;
	}
	
	/// <summary>
	/// Scratch outputs passed by reference to NGUIText.ParseSymbol in GetLegalString. Their
	/// resulting values are not read.
	/// </summary>
	private static BetterList<Color>	_temp_colors = new BetterList<Color>();
	private static int _temp_sub;
	private static bool _temp_bold;
	private static bool _temp_italic;
	private static bool _temp_underline;
	private static bool _temp_strike;
	private static bool _temp_ignoreColor;
	private static bool _temp_premultiply = false;
}
