/*
 * Copies update files from the process's current directory into an installed product's folders.
 * CopyCabinetFiles moves xml/cab pairs into the Installer subfolder.
 * CopyAdditionFilesExtractingZip matches package ids flagged print or presen in the install
 * folder's Data\inst_package.xml against zip names listed in mod_package.xml, extracts each zip
 * into a fixed temp folder and merges it into the install folder through CopyDirectory.
 * isFileNewer decides whether a file replaces its target: it compares the CopyFileCheckVer
 * attribute for xml/xsl, the file version for exe/dll, and otherwise last-write times, using
 * VersionAttr for four-part versions. CopyDirectory reads LocalInstallFolder and NetInstallFolder
 * to decide which missing System\Print or System\Presen folders it must not create, and
 * GetUpdateSubjectIndex fills the static subject properties from marker files beside the
 * executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace CopyUpdateFiles
{
    public class UpdateFile
    {
        /// <summary>
        /// Set by GetUpdateSubjectIndex and shared by all instances; they hold -1 or empty strings
        /// when no subject marker file was found.
        /// </summary>
        public static string ExeVersionString { get; set; }
        public static int SubjectIndex { get; set; }
        public static string SubjectString { get; set; }
        public static string SubjectStringJpn { get; set; }
        //---フォルダパス変数---// 
        //ローカルにインストールされているフォルダ
        public string LocalInstallFolder { get; set; }   
        //ネットにインストールされているフォルダ
        public string NetInstallFolder { get; set; }  

        /// <summary>
        /// Both folders start empty, so isSystemExeFolder returns false until a caller assigns at
        /// least one of them.
        /// </summary>
        public UpdateFile()
        {
            // ファイルパス変数の初期化

            LocalInstallFolder = "";
            NetInstallFolder = "";
        }

        ///<summary>
        ///<para>CopyフォルダのあるフォルダがMath用かScience用かを探して</para>
        ///<para>SubjectIndexにMath:1 / Science:2 として返す</para>
        ///<para>SubjectStringにSubjectLogos GetProperty()のKeyPart用の文字列を返す。（一年半前のコードからの移植）</para>
        ///</summary>
        public static int GetUpdateSubjectIndex()
        {
            int ret = -1;
            // Reset first so that a call finding no marker file leaves -1 and empty strings
            // instead of an earlier result. The marker files are looked up beside the executable,
            // not in the current directory that the copy methods read from.
            SubjectIndex = -1;
            SubjectString = "";
            SubjectStringJpn = "";

            // 実行ファイルのあるフォルダ
            string folder = Path.GetDirectoryName(Application.ExecutablePath);

            // folderに科目ファイル(.sbj)があるのか
            if (File.Exists(Path.Combine(folder, "StdbMath.sbj")) == true)
            {  //数学用の subject nameを入力
                // Math is tested first, so a folder holding both marker files counts as Math
                // (index 1).
                SubjectString = "StdbNeoMath";
                SubjectIndex = 1;
                SubjectStringJpn = "数学";

            }
            else if (File.Exists(Path.Combine(folder, "StdbScience.sbj")) == true)
            {  //理科用の subject nameを入力
                SubjectString = "StdbNeoScience";
                SubjectIndex = 2;
                SubjectStringJpn = "理科";
            }

            ret = SubjectIndex;

            return ret;
        }

        ///<summary>
        /// xmlとcabファイルコピー
        ///</summary>
        /// <returns>false when a pair could not be copied</returns>
        public bool CopyCabinetFiles(string InstallFolder)
        {
            bool ret = true;

            // A missing install folder counts as success: true is returned and nothing is copied.
            if (Directory.Exists(InstallFolder) == false)
                return ret;

            try
            {
                // The Installer subfolder is not created here; if it is missing, each File.Copy
                // below throws, the inner catch records false, and the loop goes on with the next
                // pair.
                string dataFolder = Path.Combine(InstallFolder, "Installer");

                //更新パッチフォルダからxmlファイルを取ってくる
                string[] tmpFiles = Directory.GetFiles(@".\", "*.xml");

                // Every xml in the current directory is a candidate, paired with a .cab of the
                // same base name in the same directory.
                foreach (string srcXml in tmpFiles)
                {
                    //コピー先にあるxmlと比較して日付などで古ければ
                    string dstXml = Path.Combine(dataFolder, Path.GetFileName(srcXml));
                    // For example, ".\123.xml" gives dstXml Installer\123.xml, dstCab
                    // Installer\123.cab and srcCab .\123.cab.
                    string dstCab = string.Format(@"{0}\{1}.cab", dataFolder.TrimEnd('\\'), Path.GetFileNameWithoutExtension(srcXml));
                    string srcCab = string.Format(@".\{0}.cab", Path.GetFileNameWithoutExtension(srcXml));

                    // For xml, isFileNewer compares only CopyFileCheckVer versions, with no
                    // timestamp fallback. A destination xml that is missing or has no readable
                    // version counts as older, a source without one never copies, and equal
                    // versions do not copy.
                    if ((File.Exists(srcCab) == true) && this.isFileNewer(srcXml, dstXml) == true)
                    {   //ファイルのコピー 上書き
                        // The cab is written before its xml, so a failed pair keeps its old xml
                        // and is copied again on the next run. A failed pair does not stop the
                        // others.
                        try
                        {
                            File.Copy(srcCab, dstCab, true);
                            File.Copy(srcXml, dstXml, true);
                        }
                        catch (Exception ex)
                        {
                            ex.Message.ToString();  //ビルドで消えます。
                            ret = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when listing the current directory fails; no pair is copied after that
                // point.
                ex.Message.ToString();  //ビルドで消えます。
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 追加ファイルをZipに解答して展開先へコピーする
        /// </summary>
        /// <param name="InstallFolder"></param>
        /// <returns>-1:Undefiend / 0:Successful / -2:exeデーターフォルダー指定エラー /  -3:追加の対象なし</returns>
        public int CopyAdditionFilesExtractingZip(string InstallFolder)
        {
            int ret = -1;
            int printRet = -1;
            int presenRet = -1;
            
            if (Directory.Exists(InstallFolder) == false)
            {
                ret = -2;
                return ret;
            }

            // The folder has a fixed name under the user's temp path. Both the print and presen
            // passes use it, and it is reused on later runs.
            string tempGuidFolder = Path.Combine(Path.GetTempPath(), "{89F216CF-5A81-4572-89B7-2A53E532C543}");

            if (Directory.Exists(tempGuidFolder) == false)
            {
                Directory.CreateDirectory(tempGuidFolder);
                if (Directory.Exists(tempGuidFolder) == false)
                {
                    return ret;
                }
            }

            // Print (1) runs before presen (2). Exceptions thrown by either call are not caught in
            // this method and reach the caller.
            printRet = CopyAdditionFiles(InstallFolder, tempGuidFolder, 1);
            presenRet = CopyAdditionFiles(InstallFolder, tempGuidFolder, 2);

            // The result is -1 when a copy of print or presen failed. Otherwise it is 0 when at
            // least one of them copied an archive, and -3 only when both found nothing to copy.
            if (printRet == -1 || presenRet == -1)
            {
                ret = -1;
            }
            else if (printRet != 0 && presenRet != 0)
            {
                ret = -3;
            }
            else
            {
                ret = 0;
            }

            return ret;
        }

        /// <summary>
        /// Handles one system: ids flagged for SystemIndex (1 print, 2 presen) in
        /// InstallFolder\Data\inst_package.xml are looked up in .\mod_package.xml, and each listed
        /// zip found in the current directory is extracted and merged into InstallFolder.
        /// Exceptions from copying, extracting or deleting are not caught here; they end the loop
        /// and reach the caller.
        /// </summary>
        public int CopyAdditionFiles(string InstallFolder, string TempGuidFolder, int SystemIndex)
        {
            // The result stays -3 unless at least one archive was extracted and its folder copied
            // into the install folder. It is -1 when copying a folder failed.
            int ret = -3; //Program が 100% Complete まで進むのが０なので…

            //mod_package.xmlとinst_package.xmlを突き合わせてアップデート対象フォルダを取得する。
            Dictionary<string, List<string>> idsDic = this.getUpdateIdsFromModPackage(@".\mod_package.xml", SystemIndex);

            string installedIds = "";
            // Any SystemIndex other than 1 or 2 leaves installedIds empty, so the method returns
            // -3.
            if (SystemIndex == 1)
            {
                //インストールフォルダーにあるprintフラグ付きのインストールIdを取得
                installedIds = this.getPrintInstalledIdsFromInstPackage(Path.Combine(InstallFolder,"Data"));
            }
            else if (SystemIndex ==2)
            {
                //インストールフォルダーにあるpresenフラグ付きのインストールIdを取得
                installedIds = this.getPresenInstalledIdsFromInstPackage(Path.Combine(InstallFolder,"Data"));
            }

            if (string.IsNullOrEmpty(installedIds))
            {
                return ret;
            }

            // For example, "101,103" gives the ids "101" and "103"; the readers below build the
            // string without spaces.
            string[] modIds = installedIds.Split(',');

            List<string> values = new List<string>();
            foreach (string id in modIds)
            {
                // Ids with no entry in mod_package.xml are skipped. TryGetValue replaces values
                // with the stored list, so the list created above is only a placeholder.
                if (idsDic.TryGetValue(id, out values))
                {
                    foreach (string value in values)
                    {
                        string tempZip = Path.Combine(TempGuidFolder, value);
                        // Zip names are relative to the current directory. A name that is not
                        // present there is skipped and leaves ret unchanged.
                        if (File.Exists(string.Format(@".\{0}", value)))
                        {
                            // The archive must contain a top-level folder named after the zip
                            // without its extension; for example, "A.zip" must yield
                            // TempGuidFolder\A. Only that folder is merged.
                            string tempFolder = Path.Combine(TempGuidFolder, Path.GetFileNameWithoutExtension(tempZip));

                            string destFolder = InstallFolder;

                            // The zip is copied into the temp folder first, overwriting any
                            // earlier copy with the same name.
                            File.Copy(string.Format(@".\{0}", value), tempZip, true);

                            // Entry names in the archive are decoded with the shift_jis code page.
                            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(tempZip, Encoding.GetEncoding("shift_jis")))
                            {
                                // Extraction goes into TempGuidFolder itself and silently
                                // overwrites leftovers from earlier runs.
                                zip.ExtractAll(string.Format(@"{0}\", TempGuidFolder), Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                            }
                            
                            // If the expected folder did not appear, nothing is copied and ret
                            // keeps its value.
                            if (Directory.Exists(tempFolder) && Directory.Exists(destFolder))
                            {    
                                bool copied = this.CopyDirectory(tempFolder, destFolder);
                                //あとかたづけ
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(tempFolder, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                                // Once ret is -1 it stays -1. For example, if the first zip merges
                                // (0), the second fails (-1) and the third succeeds, the result is
                                // still -1.
                                ret = (copied == true && ret != -1) ? 0 : -1; // OK、コピーに失敗していれば -1
                            }
                            File.Delete(tempZip);
                        }
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Print-only variant that does not read mod_package.xml: each print-flagged id maps
        /// directly to .\Mod&lt;id&gt;.zip, which must hold a top-level Mod&lt;id&gt; folder. For
        /// example, id 12 gives .\Mod12.zip, which extracts to TempGuidFolder\Mod12. The result
        /// codes follow the three-argument overload.
        /// </summary>
        public int CopyAdditionFiles(string InstallFolder, string TempGuidFolder)
        {
            int ret = -3; //Program が 100% Complete まで進むのが０なので…
            
            //インストールフォルダーにあるprintフラグ付きのインストールIdを取得
            string installedIds = this.getPrintInstalledIdsFromInstPackage(Path.Combine(InstallFolder, "Data")); 
            if (string.IsNullOrEmpty(installedIds))
            {
                return ret;
            }

            string[] modIds = installedIds.Split(',');

            foreach (string modId in modIds)
            {
                string modZip = string.Format(@".\Mod{0}.zip",modId);
                
                //Zip展開作業
                string tempZip = Path.Combine(TempGuidFolder, string.Format("Mod{0}.zip",modId));

                if (File.Exists(modZip))
                {  
                    string tempFolder = Path.Combine(TempGuidFolder, string.Format("Mod{0}",modId));

                    //展開先（インストールフォルダーのあるフォルダ）
                    string destFolder = InstallFolder;

                    File.Copy(modZip, tempZip, true);

                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(tempZip, Encoding.GetEncoding("shift_jis")))
                    {
                        //ファイル名を明示的にZip展開先にする. //ここのTempFolderと↑tempFolderが等しくなければならない。
                        zip.ExtractAll(string.Format(@"{0}\",TempGuidFolder), Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }

                    //Zip展開先と展開先フォルダが存在したら、コピー作業
                    if (Directory.Exists(tempFolder) && Directory.Exists(destFolder))
                    {    
                        bool copied = this.CopyDirectory(tempFolder, destFolder);
                        //あとかたづけ
                        Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(tempFolder, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                        // As in the other overload, a single failed merge fixes the result at -1
                        // for the rest of the loop.
                        ret = (copied == true && ret != -1) ? 0 : -1; // OK、コピーに失敗していれば -1
                    }

                    File.Delete(tempZip);
                    
                }
            }

            return ret;
        }

        ///<summary>
        ///フォルダー単位のコピー 速度より簡便性を優先させて再帰をさせています。
        ///</summary>
        /// <returns>false when a file or folder could not be copied</returns>
        public bool CopyDirectory(string srcDir, string dstDir, bool bSrcFileExistOnly = false)
        {
            bool ret = true;

            try
            {
                // A missing source counts as success, so callers can pass folders that an update
                // may not contain.
                if (Directory.Exists(srcDir) == false)
                    return ret;

                if (Directory.Exists(dstDir) == false)
                {
                    // The test depends on LocalInstallFolder and NetInstallFolder. When a missing
                    // dstDir lies under System\Print or System\Presen of either folder, this whole
                    // subtree is skipped and true is returned.
                    if (isSystemExeFolder(dstDir) == true)
                        return ret;  //System内のフォルダ以外ではフォルダが存在するのが前提での処理なので、新規作成はしない

                    Directory.CreateDirectory(dstDir);
                }
                    
                //ファイルのコピー
                foreach (string srcFile in Directory.GetFiles(srcDir))
                {
                    string dstFile = Path.Combine(dstDir, Path.GetFileName(srcFile));

                    // The File.Exists short-circuit means isFileNewer, which reads the
                    // destination's version for exe/dll, runs only on destinations that exist. The
                    // timestamp flag lets a file with an equal version still replace its target
                    // when its write time is strictly later.
                    if (File.Exists(dstFile) == false || this.isFileNewer(srcFile, dstFile, true) == true)
                    {
                        // File.Copy with overwrite throws on a read-only target, so the flag is
                        // cleared first.
                        if (this.IsReadOnlyFile(dstFile) == true)
                        {
                            // 読み取り専用を解除
                            FileAttributes attr = File.GetAttributes(dstFile);
                            attr &= ~FileAttributes.ReadOnly;
                            File.SetAttributes(dstFile, attr);
                        }
                        File.Copy(srcFile, dstFile, true);
                    }
                }

                //ディレクトリのコピー（再帰を使用）
                foreach (string srcdir in Directory.GetDirectories(srcDir))
                {
                    string dstdir = Path.Combine(dstDir, Path.GetFileName(srcdir));
                    // A failing subfolder marks the result false, but the remaining subfolders are
                    // still copied. The recursion uses the default for the third argument.
                    if (CopyDirectory(srcdir, dstdir) == false)
                        ret = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends copying of this folder level. Files already copied stay, and
                // false is returned.
                ex.Message.ToString();  //ビルドで消えます。
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns false for a missing file and when reading its attributes throws.
        /// </summary>
        private bool IsReadOnlyFile(string file)
        {
            bool ret = false;
            try
            {
                if (File.Exists(file))
                {
                    ret = (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();  //ビルドで消えます。
            }
            return ret;
        }

        /// <summary>
        /// dirで指定されたフォルダがSytem PrintないのExeと同じフォルダなのか調べます。
        /// </summary>
        /// <param name="dir"></param>
        private bool isSystemExeFolder(string dir)
        {
            // This is a prefix test through IndexOf == 0: with LocalInstallFolder "C:\App", both
            // "C:\App\System\Print" and "C:\App\System\Print\Sub" match. The comparison is
            // case-sensitive, so dir must be spelled like the paths built from the properties.
            // NetInstallFolder is checked only when the local folder did not match.
            bool ret = false;

            string tmp_systemFolder = "";
            string tmp_eachSubjectPresenFolder = "";

            if (string.IsNullOrEmpty(this.LocalInstallFolder) == false)
            {
                tmp_systemFolder = Path.Combine(this.LocalInstallFolder, "System", "Print");
                tmp_eachSubjectPresenFolder = Path.Combine(this.LocalInstallFolder, "System", "Presen");

                ret = (dir.IndexOf(tmp_systemFolder) == 0 || dir.IndexOf(tmp_eachSubjectPresenFolder) == 0); //0のが頭にあればSystemフォルダの何かである
            }

            if (ret == false && string.IsNullOrEmpty(this.NetInstallFolder) == false)
            {
                tmp_systemFolder = Path.Combine(this.NetInstallFolder, "System", "Print");
                tmp_eachSubjectPresenFolder = Path.Combine(this.NetInstallFolder, "System", "Presen");

                ret = (dir.IndexOf(tmp_systemFolder) == 0 || dir.IndexOf(tmp_eachSubjectPresenFolder) == 0); //0のが頭にあればSystemフォルダの何かである
            }
            return ret;
         }

        /// <summary>
        /// ファイルのタイムスタンプを比較する
        /// </summary>
        /// <param name="newFile"></param>
        /// <param name="existingFile"></param>
        /// <returns></returns>
        public static bool IsTimeStampNewer(string newFile, string existingFile)
        {
            // A missing source gives false and a missing target gives true. Otherwise the result
            // is true only when the source's write time is strictly later, so equal times give
            // false.
            bool ret = true;

            if (File.Exists(newFile) == true)
            {
                if (File.Exists(existingFile))
                {
                    DateTime newFileTime = File.GetLastWriteTime(newFile);
                    DateTime existingFileTime = File.GetLastWriteTime(existingFile);
                    // タイムスタンプを比較して、新しいかどうかを判断する
                    ret = (newFileTime > existingFileTime);
                }
                else
                {
                    ret = true;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// インストーラフォルダを指定してインストールしてあるIDを取得。
        /// </summary>
        /// <param name="installerFolder"></param>
        /// <returns>カンマ区切りで取得</returns>
        private string getInstalledIdsFromXmlFile(string installerFolder)
        {
            string ret = "";

            //インストーラフォルダのxmlの数だけforeachまわす。
            string[] installedXmls = Directory.GetFiles(installerFolder, "*.xml");

            string modId = "";
            foreach (string xmlFile in installedXmls)
            {
                modId = Path.GetFileNameWithoutExtension(xmlFile);
                if (this.isDigitalAllChars(modId))
                {
                    ret += string.Format("{0},", modId);
                }
            }
            if (string.IsNullOrEmpty(ret) == false)
            {
                ret = ret.TrimEnd(',');
            }
            return ret;
        }

        /// <summary>
        /// インストールフォルダーのあるフォルダを指定してpresenフラグのあるインストールに限りIDを取得。
        /// </summary>
        /// <param name="dataFolder"></param>
        /// <returns>リストで取得</returns>
        private string getPresenInstalledIdsFromInstPackage(string dataFolder)
        {
            // Returns comma-joined ids of package elements whose presen attribute is "true", or an
            // empty string.
            string ret = "";

            //inst_package.xmlからフォルダを探す。
            string instPackageXml = Path.Combine(dataFolder, "inst_package.xml");

            string id = "";
            string flag = "";

            // A missing or malformed inst_package.xml is swallowed. Ids read before the error are
            // still returned, and an empty string is returned if there are none.
            try
            {
                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.IgnoreWhitespace = true;
                xrs.IgnoreComments = true;

                using (XmlReader xtr = XmlReader.Create(instPackageXml, xrs))
                {
                    while (xtr.Read())
                    {
                        XmlNodeType nType = xtr.MoveToContent();
                        // Only elements with local name package that carry attributes are read;
                        // any namespace prefix is ignored.
                        if (nType == XmlNodeType.Element && xtr.HasAttributes == true && xtr.LocalName == "package") // ２度手間だが信頼性と互換性の為
                        {
                            id = xtr.GetAttribute("Id");
                            flag = xtr.GetAttribute("presen");

                            // The flag must be exactly lowercase "true"; "True" or "1" do not
                            // count.
                            if (string.IsNullOrEmpty(flag) == false && flag == "true")
                            {
                                ret += string.Format("{0},", id);
                            }
                        }
                    }
                    xtr.Close();
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();  //ビルドで消えます。
            }

            // Removes the trailing comma left by the format above, so "101,103," becomes
            // "101,103".
            if (string.IsNullOrEmpty(ret) == false)
            {
                ret = ret.TrimEnd(',');
            }

            return ret;
        }
        /// <summary>
        /// Reads the same way as the presen variant but tests the print attribute. For example,
        /// packages 101 print="true", 102 print="false" and 103 print="true" give "101,103".
        /// </summary>
        private string getPrintInstalledIdsFromInstPackage(string dataFolder)
        {
            string ret = "";

            //inst_package.xmlからフォルダを探す。
            string instPackageXml = Path.Combine(dataFolder, "inst_package.xml");

            string id = "";
            string flag = "";

            try
            {
                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.IgnoreWhitespace = true;
                xrs.IgnoreComments = true;

                using (XmlReader xtr = XmlReader.Create(instPackageXml, xrs))
                {
                    while (xtr.Read())
                    {
                        XmlNodeType nType = xtr.MoveToContent();
                        if (nType == XmlNodeType.Element && xtr.HasAttributes == true && xtr.LocalName == "package") // ２度手間だが信頼性と互換性の為
                        {
                            id = xtr.GetAttribute("Id");
                            flag = xtr.GetAttribute("print");

                            if (string.IsNullOrEmpty(flag) == false && flag == "true")
                            {
                                ret += string.Format("{0},", id);
                            }
                        }
                    }
                    xtr.Close();
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();  //ビルドで消えます。
            }

            if (string.IsNullOrEmpty(ret) == false)
            {
                ret = ret.TrimEnd(',');
            }

            return ret;
        }

        /// <summary>
        /// modxxxxを突き合わせて更新対象のID+Versionを取得。
        /// </summary>
        /// <param name="modPackageXml"></param>
        /// <returns>List<string></returns>
        private Dictionary<string, List<string>> getUpdateIdsFromModPackage(string modPackageXml, int SystemIndex)
        {

            // Maps each package Id to the text of its print or presen child elements. For example,
            // <package
            // Id="101"><print>A.zip</print><print>B.zip</print><presen>C.zip</presen></package>
            // with SystemIndex 1 gives "101" -> [A.zip, B.zip].
            Dictionary<string,List<string>> idsDic = new Dictionary<string,List<string>>();
            
            //type=Presenでチェックさせる。
            string featuringElement = this.getFeatureElementString(SystemIndex);
            string id = "";
            List<string> values = new List<string>();
 
            XmlReader xtr = null;

            try
            {
                // The file is opened relative to the process's current directory.
                using (StreamReader sr = new StreamReader(@".\mod_package.xml")) // !!!! curretの場所が重要
                {
                    xtr = XmlReader.Create(sr);

                    while (xtr.Read())
                    {
                        if (xtr.NodeType == XmlNodeType.Element)
                        {
                            // A package without attributes sets id to "", so that package is
                            // dropped at its end tag. A self-closing package produces no end-tag
                            // node, so its Id is replaced by the next package's before anything is
                            // stored.
                            if (xtr.LocalName == "package")
                            {
                                id = (xtr.HasAttributes == true) ? xtr.GetAttribute("Id") : "";
                                continue;
                            }
                            else if (xtr.LocalName == featuringElement)
                            {
                                // ReadString returns the element's text and leaves the reader on
                                // its end tag.
                                values.Add(xtr.ReadString());
                                continue;
                            }
                        }
                        else if (xtr.NodeType == XmlNodeType.EndElement && xtr.LocalName == "package")
                        {
                            List<string> chk = new List<string>();
                            // The first occurrence of a duplicate Id wins, and packages with no
                            // matching child add nothing. The list is copied because values is
                            // reused for the next package.
                            if (string.IsNullOrEmpty(id) == false && values.Count() > 0 && idsDic.TryGetValue(id, out chk) == false)
                            {
                                idsDic.Add(id, new List<string>(values));
                            }
                            values.Clear();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors are swallowed; packages completed before the error stay in the
                // dictionary.
                ex.Message.ToString();  //ビルドで消えます。
            }
            finally
            {
                if( xtr != null)
                    xtr.Close();
            }
            return idsDic;
        }

        private string getFeatureElementString(int SystemIndex)
        {
            // Any other index yields "", which matches no element name, so
            // getUpdateIdsFromModPackage returns an empty dictionary.
            string ret = "";

            if (SystemIndex == 1)
            {
                ret = "print";
            }
            else if (SystemIndex == 2)
            {
                ret = "presen";
            }

            return ret;
        }

        /// <summary>
        /// 数字で書いてあるかどうかを判別する
        /// </summary>
        /// <param name="Str"></param>
        /// <returns></returns>
        private bool isDigitalAllChars(string Str)
        {
            // An empty string gives false. Only ASCII '0' to '9' pass, so full-width digits or a
            // sign make the result false.
            bool bRet = Str.Count() > 0 ? true : false;

            foreach (char ch in Str)
            {
                if (ch < '0' || '9' < ch)
                {
                    bRet = false;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns true when fileA should replace fileB. With bTimeStampCompare set, equal versions
        /// fall back to write times; without it, equal versions never count as newer.
        /// </summary>
        private bool isFileNewer(string fileA, string fileB, bool bTimeStampCompare = false)
        {
            bool isNewer = false;
            // Only fileA's extension selects the comparison, which is then applied to both files.
            string ext = Path.GetExtension(fileA).ToLower();

            if ((ext == ".xml") || (ext == ".xsl"))
            {
                // The version comes from the CopyFileCheckVer attribute of the root element, and
                // is null when the attribute is absent or unreadable.
                VersionAttr VA = GetVersionFromXml(fileA);
                VersionAttr VB = GetVersionFromXml(fileB);
                if (bTimeStampCompare == true)
                {
                    // IsSameVersion is true when both versions are null, so two xml files without
                    // versions are compared by timestamp.
                    if (VersionAttr.IsSameVersion(VA, VB) == true)
                    {
                        // バージョンが等しいときはタイムスタンプを比較する
                        isNewer = UpdateFile.IsTimeStampNewer(fileA, fileB);
                    }
                    else
                    {
                        isNewer = VersionAttr.IsNewer(VA, VB);
                    }
                }
                else
                {
                    isNewer = VersionAttr.IsNewer(VA, VB);
                }
            }
            else if ((ext == ".exe") || (ext == ".dll"))
            {
                // This branch needs fileB to exist. CopyDirectory only reaches it when the
                // destination exists.
                // The numeric parts are used, as the version string can carry text after the
                // numbers.
                FileVersionInfo fviA = FileVersionInfo.GetVersionInfo(fileA);
                VersionAttr VA = VersionAttr.Parse(string.Format("{0}.{1}.{2}.{3}", fviA.FileMajorPart, fviA.FileMinorPart, fviA.FileBuildPart, fviA.FilePrivatePart));

                FileVersionInfo fviB = FileVersionInfo.GetVersionInfo(fileB);
                VersionAttr VB = VersionAttr.Parse(string.Format("{0}.{1}.{2}.{3}", fviB.FileMajorPart, fviB.FileMinorPart, fviB.FileBuildPart, fviB.FilePrivatePart));

                if (bTimeStampCompare == true)
                {
                    if (VersionAttr.IsSameVersion(VA, VB) == true)
                    {
                        // バージョンが等しいときはタイムスタンプを比較する
                        isNewer = UpdateFile.IsTimeStampNewer(fileA, fileB);
                    }
                    else
                    {
                        isNewer = VersionAttr.IsNewer(VA, VB);
                    }
                }
                else
                {
                    isNewer = VersionAttr.IsNewer(VA, VB);
                }
            }
            else
            {
                // 上記以外の場合,タイムスタンプを比較する。
                isNewer = UpdateFile.IsTimeStampNewer(fileA, fileB);
            }
            return isNewer;
        }

        /// <summary>
        /// Returns null when the file cannot be opened, when its root element has no
        /// CopyFileCheckVer attribute, or when the value cannot be parsed.
        /// </summary>
        public VersionAttr GetVersionFromXml(string path)
        {
            VersionAttr VA = null;

            // 読み取りXMLオブジェクトのタイプを出す
            XmlReader xTr = null;
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    //ストリームから、xml形式の読取りに使う XmlReader を作る
                    xTr = XmlReader.Create(sr);

                    while (xTr.Read())
                    {
                        // Only the first element read (the root) is inspected; the loop stops
                        // there whether or not the attribute is present.
                        if (xTr.NodeType == XmlNodeType.Element)
                        {
                            string version = GetAttributeCaseInsensitive(xTr, "CopyFileCheckVer");
                            if (version == null) break;
                            // Parse throws FormatException on a non-numeric part; the catch below
                            // then leaves VA null.
                            VA = VersionAttr.Parse(version);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();  //ビルドで消えます。
            }
            finally
            {
                if (xTr != null)
                    xTr.Close();
            }

            return VA;
        }


        /// <summary>
        /// Returns the value of the first unprefixed attribute whose name matches ignoring case, or
        /// null when there are no attributes or none match.
        /// </summary>
        public string GetAttributeCaseInsensitive(XmlReader xtr, string name)
        {
            string ValueStr = null;

            if (xtr.MoveToFirstAttribute() == true)
            {
                do
                {
                    // Prefixed attributes such as ns:CopyFileCheckVer are skipped.
                    if (xtr.Prefix == "" && xtr.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        ValueStr = xtr.Value;
                        break;
                    }
                } while (xtr.MoveToNextAttribute() == true);

                // Puts the reader back on the element so the caller's reading continues from
                // there.
                xtr.MoveToElement();
            }

            return ValueStr;
        }
    }

    /// <summary>
    /// Holds a four-part version (Major.Minor.Build.Private) compared field by field.
    /// </summary>
    public class VersionAttr
    {
        public VersionAttr()
        {

        }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Private { get; set; }

        /// <summary>
        /// For example, "1,2,3" becomes "1.2.3", which gives 1.2.3.0. Parts after the fourth are
        /// ignored, and null gives 0.0.0.0. An empty or non-numeric part such as "1.2b" makes
        /// int.Parse throw FormatException.
        /// </summary>
        public static VersionAttr Parse(string str)
        {
            VersionAttr VA = new VersionAttr();
            VA.Major = 0;
            VA.Minor = 0;
            VA.Build = 0;
            VA.Private = 0;

            if (str != null)
            {
                str = str.Replace(',', '.');

                string[] sp = str.Split('.');

                if (sp.Length > 0)
                    VA.Major = int.Parse(sp[0]);
                if (sp.Length > 1)
                    VA.Minor = int.Parse(sp[1]);
                if (sp.Length > 2)
                    VA.Build = int.Parse(sp[2]);
                if (sp.Length > 3)
                    VA.Private = int.Parse(sp[3]);
            }

            return VA;
        }

        public static bool IsNewer(VersionAttr VerA, VersionAttr VerB)
        {
            bool bRet = false;

            if (VerA != null && VerB != null)
            {
                if (VerA.Major > VerB.Major) bRet = true;
                else if (VerA.Major < VerB.Major) bRet = false;
                else if (VerA.Minor > VerB.Minor) bRet = true;
                else if (VerA.Minor < VerB.Minor) bRet = false;
                else if (VerA.Build > VerB.Build) bRet = true;
                else if (VerA.Build < VerB.Build) bRet = false;
                else bRet = (VerA.Private > VerB.Private) ? true : false;
            }
            else if (VerA == null)
            {
                bRet = false;
            }
            else
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Two nulls count as the same version, and one null never matches. Parse never returns
        /// null, so nulls come from GetVersionFromXml.
        /// </summary>
        public static bool IsSameVersion(VersionAttr VerA, VersionAttr VerB)
        {
            bool bRet = false;

            if (VerA == null && VerB == null)
            {
                bRet = true;
            }
            else if (VerA != null && VerB != null)
            {
                bRet = (VerA.Major == VerB.Major && VerA.Minor == VerB.Minor && VerA.Private == VerB.Private && VerA.Build == VerB.Build);
            }
            return bRet;
        }

        public override String ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Private);
        }
    }
}
