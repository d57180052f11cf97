/*
 * Uploads built asset bundles to a Parse backend. Start treats each folder under the working
 * directory's AssetBundles as one platform. For each platform it rebuilds the encrypted version
 * file against the copy on the server, then deletes every object of class "DLC_" + platform name.
 * It then uploads each bundle, or its split pieces, and finally the version file, each as a
 * ParseFile plus a ParseObject that refers to it. Task lists are polled once per frame until every
 * task reports completion.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Parse;
using app;

namespace app.debug
{
	public class EditorAssetUpload : MonoBehaviour
	{
		/// <summary>
		/// Report does nothing. The class exists only to fill SaveAsync's progress argument.
		/// </summary>
		public class Progress : IProgress<ParseUploadProgressEventArgs>
		{
			public void Report(ParseUploadProgressEventArgs args)
			{
			}
		}

		List<Task> delete_task_list_ = new List<Task>();
		List<Task> upload_task_list_ = new List<Task>();

		private void Awake()
		{
		}

		IEnumerator Start()
		{
			delete_task_list_.Clear();
			upload_task_list_.Clear();

			string work_dir = Directory.GetCurrentDirectory() + "/" + "AssetBundles" + "/";
			string[] platform_dirs = Directory.GetDirectories(work_dir);
			foreach (var pdir in platform_dirs)
			{
				var version_file = pdir + "/" + AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version);
				var platform_cry = Path.GetFileName(pdir);
				var platform = AssetBundleDef.NameToTag(platform_cry).ToString();
				var class_name = "DLC_" + platform;

				// The version file is rebuilt first because the list of files uploaded below is
				// read from it.
				yield return StartCoroutine(CreateAssetBundleVersionFile(pdir));
				
				// Deletion is waited on before any upload of this platform starts, so the new
				// objects are not removed along with the old ones.
				var clear_cor = StartCoroutine(ClearObject(class_name));
				
				yield return clear_cor;

				var data = Cryptography.Load(version_file, Util.GetStrRand());
				var version_data = LitJson.JsonMapper.ToObject<AssetBundleVersion>(data);

				foreach (var info in version_data.params_)
				{
					// A split bundle uploads only its listed pieces. An unsplit bundle uploads the
					// file named by TagToSha256 of its tag.
					if(info.split_files != null && info.split_files.Length > 0)
					{
						foreach(var split_file in info.split_files)
						{
							var path = pdir + "/" + split_file;
							Upload(path, class_name);
						}
					}
					else
					{
						var path = pdir + "/" + AssetBundleDef.TagToSha256(info.name_tag);
						Upload(path, class_name);
					}
				}

				Upload(version_file, class_name);
			}

			// Uploads for all platforms run at the same time and are only awaited here. Faulted
			// and cancelled tasks also count as completed, so a failure is logged but does not
			// stall the loop.
			if (upload_task_list_.Count > 0)
			{
				while (upload_task_list_.Exists(s => !s.IsCompleted))
				{
					yield return null;
				}
			}
			
			Util.Log("Upload Complete!");

			yield return null;
		}

		public IEnumerator ClearObject(string class_name)
		{
			var pq = new ParseQuery<ParseObject>(class_name);
			var task = pq.FindAsync();

			// The list is cleared only in Start, so the wait below also covers earlier platforms'
			// tasks, which are already finished by then.
			delete_task_list_.Add(task);

			IEnumerable<ParseObject> parse_class = null;
			// The delete tasks started in the continuation are joined into one task, which is added
			// to the list here, so the wait loop below waits for every delete.
			delete_task_list_.Add(task.ContinueWith(s =>
			{
				var delete_tasks = new List<Task>();
				// When the query fails, the list stays empty and WhenAll completes at once.
				if(CheckTask(task, "ClearObject_ " + class_name))
				{
					parse_class = task.Result;
					foreach(ParseObject obj in parse_class)
					{
						delete_tasks.Add(obj.DeleteAsync());
					}
				}

				return Task.WhenAll(delete_tasks);
			}).Unwrap());

			if (delete_task_list_.Count > 0)
			{
				while (delete_task_list_.Exists(s => !s.IsCompleted))
				{
					yield return null;
				}
			}

			yield return null;
		}

		public void Upload(string path, string class_name)
		{
			// The file name without its extension becomes both the ParseFile name and the object's
			// "applicantName" field.
			string filename = Path.GetFileNameWithoutExtension(path);
			FileStream fs = new FileStream(path, FileMode.Open);
			BinaryReader reader = new BinaryReader(fs);
			byte[] bin = reader.ReadBytes((int)reader.BaseStream.Length);
			reader.Close();

			ParseFile asset = new ParseFile(filename, bin);

			var task_1 = asset.SaveAsync(new Progress());
			upload_task_list_.Add(task_1);

			var task_2 = task_1.ContinueWith(t =>
			{
				CheckTask(t, "SaveParseFile_ " + path);
			});

			upload_task_list_.Add(task_2);

			var task_3 = task_2.ContinueWith(s =>
			{
				// The uploaded object can be read by anyone, and public writes are denied.
				ParseACL acl = new ParseACL();
				acl.PublicWriteAccess = false;
				acl.PublicReadAccess = true;
				ParseObject obj = new ParseObject(class_name);
				obj.ACL = acl;
				obj["applicantName"] = filename;
				obj["applicantResumeFile"] = asset;
				var task_4 = obj.SaveAsync();
				// The object save and its check are handed back, so task_3 ends only after them.
				return task_4.ContinueWith(t =>
				{
					CheckTask(t, "SaveParseObject_ " + path);
				});

			}).Unwrap();
			upload_task_list_.Add(task_3);

			Util.Log("Start Upload: " + path);
		}

		bool CheckTask(Task task, string msg)
		{
			// A fault is checked before cancellation. The method returns true only for a task that
			// finished successfully.
			if (task.Exception != null || task.IsFaulted)
			{
				Util.LogWarning("task faulted! : " + task.Exception + "\n" + msg);
				return false;
			}
			else if (task.IsCanceled)
			{
				Util.LogWarning("task cancel: " + msg);
				return false;
			}
			else
			{
				Util.Log("task success: " + msg);
				return true;
			}
		}

		public IEnumerator CreateAssetBundleVersionFile(string out_path)
		{
			string[] files = Directory.GetFiles(out_path, "*.manifest");
			string url = string.Empty;

			// The URL is filled in by the callback, and the download of the current server version
			// starts only after that.
			yield return Network.GetAssetBundleURL(AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version),
				(s) => { url = s; });

			WWW www = new WWW(url);
			yield return www;
			AssetBundleVersion old_version = null;
			if (www.error != null)
			{
				Util.LogWarning("サーバーにアクセスできません");
			}
			else
			{
				// The download is written to a temporary file because Cryptography.Load reads from
				// a path. The file is deleted once it has been parsed.
				string tmp_filepath = Network.GetAssetBundlePlatformLocalPath() + "/version.tmp";
				Directory.CreateDirectory(Network.GetAssetBundlePlatformLocalPath());
				Util.Log("write_cache:" + tmp_filepath);


				BinaryWriter writer = new BinaryWriter(File.Open(tmp_filepath, FileMode.Create));
				writer.Write(www.bytes);
				writer.Flush();
				writer.Close();
				var data = Cryptography.Load(tmp_filepath, Util.GetStrRand());
				old_version = LitJson.JsonMapper.ToObject<AssetBundleVersion>(data);
				File.Delete(tmp_filepath);
			}

			var ver = new AssetBundleVersion();

			ver.params_ = new AssetBundleInfo[files.Length];
			for (int i = 0; i < files.Length; ++i)
			{
				// For "foo.manifest" the name is "foo", and the bundle hashed is out_path +
				// "/foo".
				string name = Path.GetFileNameWithoutExtension(files[i]);
				ver.params_[i].version = 0;
				ver.params_[i].name_tag = AssetBundleDef.NameToTag(name);
				string filepath = out_path + "/" + name;
				System.IO.StreamReader sr = new System.IO.StreamReader(filepath);
				string sha256 = Cryptography.CalcSha256(sr.ReadToEnd()).Replace(" ", string.Empty);
				sr.Close();
				// The first 8 hex digits of the hash become the crc. For example, "1a2b3c4d"
				// parses to 0x1A2B3C4D = 439041101.
				string crc_str = sha256.Substring(0, 8);
				ver.params_[i].crc = int.Parse(crc_str, System.Globalization.NumberStyles.HexNumber);

				if (old_version != null)
				{
					for (int k = 0; k < old_version.params_.Length; ++k)
					{
						if (old_version.params_[k].name_tag == ver.params_[i].name_tag)
						{
							// The version rises only when the content hash changed; an unchanged
							// bundle keeps its version, and a new one has version 0.
							if (old_version.params_[k].crc != ver.params_[i].crc)
							{
								ver.params_[i].version = old_version.params_[k].version + 1;
							}
							else
							{
								ver.params_[i].version = old_version.params_[k].version;
							}
						}
					}
				}

				// Start checks whether this list is non-empty to decide between uploading the
				// pieces or the whole bundle.
				ver.params_[i].split_files = Util.SplitFile(filepath, AssetBundleDef.SPLIT_SIZE);
			}

			string map = LitJson.JsonMapper.ToJson(ver);
			string local_path = out_path + "/" + AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version);
			Util.Log("output_file:" + local_path);
			Util.Log(map);
			// The file is saved in the platform folder under the same hashed name that Start reads
			// back as version_file.
			Cryptography.Save(local_path, Util.GetStrRand(), map);
		}
	}
}
