/*
 * Keeps the kiosk settings as one lazily loaded, shared Config that is read from config.xml in the
 * directory set through Path and written back by Save. Path must be set before the first Instance
 * read, because the file location is path plus the file name; a missing or unreadable file yields
 * a Config with default values. Reload drops the cached object so the next read rereads the file,
 * and GetClone gives a copy to edit that NewConfig can then install. The public properties carry
 * designer attributes so a property grid can show them, with folder and .mdb file pickers. The
 * database connection string is built by putting the absolute database file path into a format
 * string.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;


namespace KioskInfo{


#region Config
/// <summary>
/// Summary description for Config.
/// </summary>
public class Config{

	/// <summary>
	/// Shared lock that guards both creating and clearing the cached instance.
	/// </summary>
	static object lockFlag = new object();

	#region misc func
	/// <summary>
	/// Appends the platform directory separator when it is missing, so a file name can be joined by
	/// plain concatenation; "C:\kiosk" becomes "C:\kiosk\" on Windows, while "C:\kiosk\" stays as
	/// it is.
	/// </summary>
	static void _PreparePath(ref string p){
		if( !p.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ) 
			p+=System.IO.Path.DirectorySeparatorChar;
	}

	/// <summary>
	/// A path starting with '.' is resolved against Path, so Path "C:\kiosk\" with ".\catalog.mdb"
	/// gives "C:\kiosk\catalog.mdb" once GetFullPath folds the ".\" part; any other path is
	/// returned unchanged. Expects a non-empty string, since it reads the first character.
	/// </summary>
	public static string GetAbsolutePath(string relativePath){
		if( relativePath[0]=='.' ){
				return System.IO.Path.GetFullPath(path+relativePath);
		}else
			return relativePath;
	}

	/// <summary>
	/// The setter adds the trailing separator so that path+configName and path+relativePath form
	/// valid paths.
	/// </summary>
	public static string Path{
		set{	
			path = value;
			_PreparePath(ref path);
		}

		get{
			return path;
		}
	}

	static string path;


	const string configName = "config.xml";

	static Config instance;

	/// <summary>
	/// INSTANCE
	/// 
	/// Returns current instance
	/// </summary>
	[XmlIgnore]
	public static Config Instance{
		get{
			lock(lockFlag){
				if( instance==null ){
					try{
						// FileMode.Open throws when the file is missing, and the catch below
						// handles it.
						using( FileStream file = new FileStream(path+configName, FileMode.Open) ){
							XmlSerializer xmlser = new XmlSerializer( typeof(Config) );
							instance = (Config)xmlser.Deserialize(file) ;
						}//using
					}catch(Exception){
						// Any failure, such as a missing file or malformed XML, falls back to the
						// field defaults; this default object is cached but not written to disk.
						instance = new Config();
					}
				}//if instance==null

				return instance;
			}//lock
		}//get
	}

	/// <summary>
	/// Reload config from file.
	/// </summary>
	public static void Reload(){
		// The next Instance read rereads the file.
		lock(lockFlag){
			instance = null;
		}
	}
	

	#region functional

	/// <summary>
	/// Save.
	/// </summary>
	public void Save(){
		// FileMode.Create overwrites any existing config file.
		using( FileStream file = new FileStream(path+configName, FileMode.Create) ){
			XmlSerializer xmlser = new XmlSerializer( typeof(Config) );
			xmlser.Serialize(file, instance) ;
		}
	}

	/// <summary>
	/// Returns clone of current config.
	/// </summary>
	public static Config GetClone(){
		// MemberwiseClone copies each field; all fields are strings, so the clone can be edited
		// without changing the current instance.
		return (Config)Instance.MemberwiseClone();
	}
	
	/// <summary>
	/// Changes current config.
	/// </summary>		
	public static void NewConfig( Config cfg ){
		// Replaces the cached object, so later Instance reads return cfg and Save writes it.
		instance = cfg;
	}

	#endregion //functional
	#endregion //misc func

	#region params

	#region UI Common settings

	string instanceName="Kiosk #1";
	/// <summary>
	/// Name of kiosk.
	/// </summary>
	[Category("Общие настройки")]
	[DisplayName("Название киоска")]
	[Description("Название киоска поможет вам просматривать статистику заказов")]
	public string InstanceName{
		get{
			return instanceName;
		}
		
		set{
			instanceName = value;
		}
	}

	#endregion //UI Common

	#region UI Directories

	/// <summary>
	/// The relative defaults begin with '.', so GetAbsolutePath resolves them against Path.
	/// </summary>
	string imgLibraryDir = ".\\pictures\\";
	/// <summary>
	/// Директория библиотеки картинок
	/// </summary>
	[Category("Директории")]
	[DisplayName("Библиотека картинок")]
	[Description("Директория, где располагается библиотека картинок")]
	[Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public string ImgLibraryDir{
		get{
			return imgLibraryDir;
		}
		set{
			imgLibraryDir = value;
			// Only this directory setter adds the trailing separator; TxtLibraryDir and
			// OrderXMLDir store the value as given.
			_PreparePath( ref imgLibraryDir );
		}
	}

	string txtLibraryDir = ".\\txt\\";
	/// <summary>
	/// Директория библиотеки страниц
	/// </summary>
	[Category("Директории")]
	[DisplayName("Библиотека страниц")]
	[Description("Директория, где располагается библиотека страниц описаний товаров")]
	[Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public string TxtLibraryDir{
		get{
			return txtLibraryDir;
		}
		set{
			txtLibraryDir = value;
		}
	}

	string orderXMLDir = ".\\orders\\";
	/// <summary>
	/// Путь к папке xml orders
	/// </summary>
	[Category("Директории")]
	[DisplayName("Директория заказа")]
	[Description("Директория, в которую выгружаются сформированные XML файлы заказов")]
	[Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public string OrderXMLDir{
		get{
			return orderXMLDir;
		}
		set{
			orderXMLDir = value;
		}
	}

	

	/// <summary>
	/// Database connection string.
	/// Example:
	/// string.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}; Jet OLEDB:Database Password=<password>;", dbFilePath);
	/// </summary>
	string dbConnectionString;


	[Category("База данных")]
	[DisplayName("Строка соединения") ]
	[Description("Строка соединения с базой данных\n {0} - параметр вместо пути к БД")]
	public string DBConnectionString{
		set{
			dbConnectionString = value;
		}
		get{
			return dbConnectionString;
		}
	}

	/// <summary>
	/// Construct database connection string.
	/// </summary>
	public string GetDBConnectionString() {
		// The file name is resolved first, so the existence check and the connection string both
		// use the full path.
		string dbFilePath = GetAbsolutePath( dbFileName );
		if( !File.Exists( dbFilePath ) )
			throw new ApplicationException("Не найден файл БД:\n"+dbFilePath);

		// {0} in the format string receives the path; "Data Source={0};" with
		// "C:\kiosk\catalog.mdb" gives "Data Source=C:\kiosk\catalog.mdb;".
		return string.Format( dbConnectionString, dbFilePath );
	}

	
	/// <summary>
	/// Catalog file (.mdb),
	/// using by catalog.
	/// 
	/// Usualy it can be "catalog.mdb";
	/// </summary>
	string dbFileName = ".\\catalog.mdb";

	[Category("База данных")]
	[DisplayName("Используемая БД") ]
	[Description("База данных, используемая приложением")]
	[Editor(typeof(DBFileEditor), typeof(UITypeEditor))]
	public string DBFileName{
		set{
			dbFileName = value;
		}
		get{
			return dbFileName;
		}
	}

	#endregion //UI DB
	#endregion //params
}
#endregion //Config

#region DBFileEditor
class DBFileEditor: FileNameEditor{
	
	/// <summary>
	/// Turning off CheckFileExists lets the user choose a file that does not exist yet; the filter
	/// lists only .mdb files.
	/// </summary>
	protected override void InitializeDialog(System.Windows.Forms.OpenFileDialog ofd){
		ofd.CheckFileExists = false;
		ofd.Filter = "Файл БД (*.mdb)|*.mdb";
	}
}
#endregion // DBFileEditor

#region Boolean TypeConverter
public class BooleanTypeConverter: BooleanConverter{
	
	/// <summary>
	/// Ignores destType and culture; true gives the "Вкл." label and false gives "Выкл.".
	/// </summary>
	public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destType){
		if( (bool)value )
			return "Вкл.";
		else
			return "Выкл.";
	}

	/// <summary>
	/// The reverse of ConvertTo: only the exact string "Вкл." gives true, and any other string
	/// gives false.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value){
		return (string)value == "Вкл.";
	}
}
#endregion //Boolean TypeConverter

}//namespace
