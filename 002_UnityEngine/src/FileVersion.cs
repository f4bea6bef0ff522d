using System;

/// <summary>
/// カスタムファイルフォーマットのバージョン指定用型
/// </summary>
[Serializable]
public struct FileVersion : IEquatable<FileVersion>
{
	#region ------------------フィールド------------------

	/// <summary>
	/// バージョンデータ :メジャーバージョン
	/// </summary>
	public int MajorVersion;

	/// <summary>
	/// バージョンデータ :マイナーバージョン
	/// </summary>
	public int MinorVersion;

	#endregion フィールド

	#region ------------コンストラクタ/デストラクタ------------

	/// <summary>
	/// バージョン付与用コンストラクタ
	/// </summary>
	/// <param name="majorVersion">メジャーバージョン</param>
	/// <param name="minorVersion">マイナーバージョン</param>
	public FileVersion(int majorVersion, int minorVersion)
	{
		this.MajorVersion = majorVersion;
		this.MinorVersion = minorVersion;
	}
	#endregion コンストラクタ/デストラクタ

	#region ---------------パブリックメソッド---------------

	/// <summary>
	/// 文字列変換メソッド			<br/>
	/// {メジャーバージョン}.{マイナーバージョン}
	/// </summary>
	/// <returns>バージョンを表す文字列</returns>
	public override string ToString()
	{
		// Minor is printed as an integer, so 1.10 prints "1.10" and stays distinct from "1.1".
		return string.Format("{0}.{1}", MajorVersion, MinorVersion);
	}
	#endregion パブリックメソッド

	#region ---------------オペレーター関数---------------

	/// <summary>
	/// 小なり演算子
	/// </summary>
	/// <param name="lhs">比較する値</param>
	/// <param name="rhs">比較される値</param>
	/// <returns>比較結果</returns>
	public static bool operator<(FileVersion lhs, FileVersion rhs)
	{
		// Ordering is by major first, and minor decides only when majors are equal. For example,
		// 2.0 < 1.9 is false, and 1.3 < 1.10 is true because minors compare as integers.
		return !(lhs.MajorVersion < rhs.MajorVersion) ? lhs.MajorVersion == rhs.MajorVersion && lhs.MinorVersion < rhs.MinorVersion : true;
	}

	/// <summary>
	/// 小なりイコール演算子
	/// </summary>
	/// <param name="lhs">比較する値</param>
	/// <param name="rhs">比較される値</param>
	/// <returns>比較結果</returns>
	public static bool operator<=(FileVersion lhs, FileVersion rhs)
	{
		return !(lhs.MajorVersion < rhs.MajorVersion) ? lhs.MajorVersion == rhs.MajorVersion && lhs.MinorVersion <= rhs.MinorVersion : true;
	}

	/// <summary>
	/// 大なり演算子
	/// </summary>
	/// <param name="lhs">比較する値</param>
	/// <param name="rhs">比較される値</param>
	/// <returns>比較結果</returns>
	public static bool operator>(FileVersion lhs, FileVersion rhs)
	{
		// Same rule as <, mirrored. A greater major wins outright, otherwise equal majors fall
		// back to the minor.
		return !(lhs.MajorVersion > rhs.MajorVersion) ? lhs.MajorVersion == rhs.MajorVersion && lhs.MinorVersion > rhs.MinorVersion : true;
	}

	/// <summary>
	/// 大なりイコール演算子
	/// </summary>
	/// <param name="lhs">比較する値</param>
	/// <param name="rhs">比較される値</param>
	/// <returns>比較結果</returns>
	public static bool operator>=(FileVersion lhs, FileVersion rhs)
	{
		return !(lhs.MajorVersion > rhs.MajorVersion) ? lhs.MajorVersion == rhs.MajorVersion && lhs.MinorVersion >= rhs.MinorVersion : true;
	}

	/// <summary>
	/// ==演算子
	/// </summary>
	/// <param name="lhs">比較する値</param>
	/// <param name="rhs">比較される値</param>
	/// <returns>比較結果</returns>
	public static bool operator ==(FileVersion lhs, FileVersion rhs)
	{
		// Both == and != go through Equals(FileVersion), so all three always agree.
		return lhs.Equals(rhs);
	}

	/// <summary>
	/// !=演算子
	/// </summary>
	/// <param name="lhs">比較する値</param>
	/// <param name="rhs">比較される値</param>
	/// <returns>比較結果</returns>
	public static bool operator !=(FileVersion lhs, FileVersion rhs)
	{
		return !lhs.Equals(rhs);
	}

	/// <summary>
	/// オブジェクトのハッシュ値生成メソッド
	/// </summary>
	/// <returns>オブジェクトのハッシュ値</returns>
	public override int GetHashCode()
	{
		// The default value-type hash is built from the field values, so equal versions hash
		// equally.
		return base.GetHashCode();
	}

	/// <summary>
	/// バージョン番号の判定メソッド	<br/>
	/// オブジェクトのバージョン照合	<br/>
	/// いずれの値もintの範囲を超えないようにしましょう
	/// </summary>
	/// <param name="obj">比較対象</param>
	/// <returns>比較結果</returns>
	public override bool Equals(object obj)
	{
		// Testing the type before casting makes null or other boxed types return false instead of
		// throwing.
		return obj is FileVersion && Equals((FileVersion)obj);
	}

	/// <summary>
	/// バージョン番号の判定メソッド	<br/>
	/// ファイルのバージョン照合用	<br/>
	/// いずれの値もintの範囲を超えないようにしましょう
	/// </summary>
	/// <param name="other">比較対象</param>
	/// <returns>比較結果</returns>
	public bool Equals(FileVersion other)
	{
		return MajorVersion == other.MajorVersion && MinorVersion == other.MinorVersion;
	}

	/// <summary>
	/// バージョンのメジャー番号+マイナー番号 <br/>
	/// いずれの値もintの範囲を超えないようにしましょう
	/// </summary>
	public float ToFloat()
	{
		return MajorVersion + MinorVersion / (float)Math.Pow(10, MinorVersion.ToString().Length);
	}
	#endregion オペレーター関数
}
