/*
 * Saves and reads text files in the isolated store scoped to user, domain and assembly.
 * SaveAppDataToFile creates each folder along a '/'-separated path before writing the file.
 * ReadAppDataFile returns the whole file or an empty string, and FileExists checks a path. Each
 * call opens its own store through GetApplicationStroage, so no store handle is shared between
 * calls.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.SW.Common.LoggerUtility;

namespace Microsoft.SW.Common.Storage

{
     public class IsolatedStorageHelper
     {
          /// <summary>
          /// 字符串保存进指定应用程序数据文件
          /// </summary>
          /// <param name="data">字符串</param>
          /// <param name="file">文件路径</param>
          /// <returns>保存是否成功</returns>
          public static bool SaveAppDataToFile(string data, string file)
          {
               IsolatedStorageFile isFile = GetApplicationStroage();
               //创建指定的文件夹
               string[] _tempPath = file.Split('/');
               if (_tempPath.Length > 0)
               {
                    string _tempFullFolder = string.Empty;
                    // Every segment but the last is a folder: "a/b/c.txt" creates "a/" and then
                    // "a/b/", while a path with no '/' creates none.
                    for (int i = 0; i < _tempPath.Length - 1; i++)
                    {
                         _tempFullFolder += _tempPath[i] + "/";
                         // Folder creation sits outside the try, so an error here reaches the
                         // caller instead of being logged and returning false.
                         isFile.CreateDirectory(_tempFullFolder);
                    }
               }
               try
               {
                    // Create truncates an existing file, so writing shorter data over a longer
                    // existing file leaves no old trailing bytes in place.
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(file, FileMode.Create, isFile))
                    {
                         using (StreamWriter writer = new StreamWriter(stream))
                         {
                              writer.Write(data);
                              writer.Close();
                         }
                         stream.Close();
                    }
                    isFile.Close();
                    return true;
               }
               catch (Exception ex)
               {
                    // Write failures are logged at the Exception level and reported through the
                    // false return.
                    LogHelper.Log<IsolatedStorageHelper>(ex.ToString(), LogCategory.Exception);
                    return false;
               }
          }

          /// <summary>
          /// 读取指定文件的内容
          /// </summary>
          /// <param name="file">文件路径</param>
          /// <returns>文件中的内容</returns>
          public static string ReadAppDataFile(string file)
          {
               string data = string.Empty;
               try
               {
                    IsolatedStorageFile isFile = GetApplicationStroage();
                    // A missing file is not an error: the store is closed and the empty string is
                    // returned.
                    if (isFile.FileExists(file))
                    {
                         using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(file, FileMode.Open, isFile))
                         {
                              using (StreamReader reader = new StreamReader(stream))
                              {
                                   data = reader.ReadToEnd();
                                   reader.Close();
                              }
                              stream.Close();
                         }
                    }
                    isFile.Close();
                    return data;
               }
               catch
               {

               }
               // Any exception also yields the empty string, so an empty file, a missing file and
               // a failed read all look the same.
               return string.Empty;
          }

          /// <summary>
          /// 获取应用程序的存储区
          /// </summary>
          /// <returns>应用程序存储区</returns>
          private static IsolatedStorageFile GetApplicationStroage()
          {
               // With null evidence types, the store is chosen from the calling domain and
               // assembly identity.
               return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);
          }

          /// <summary>
          /// Opens a fresh store for the check, so the relative path passed to SaveAppDataToFile
          /// finds the file it wrote.
          /// </summary>
          public static bool FileExists(string path)
          {
               var file = GetApplicationStroage();
               if (file.FileExists(path))
               {
                    return true;
               }
               return false;
          }
     }
}
