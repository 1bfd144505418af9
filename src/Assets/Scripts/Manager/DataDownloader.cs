using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Networking;

/// <summary>
/// Downloads each language's JSON data into StreamingAssets/json-&lt;language&gt;. Files are named
/// after today's date, and files with an older date are deleted only when every download for that
/// language succeeded.
/// </summary>
public class DataDownloader {
	public static bool ignoreDownload = false;
	private static bool noError = true;

	public static IEnumerator Setup() {
		if (ignoreDownload) {
			yield break;
		}

		// on télécharge d'abord la langue fr par défaut
		List<string> languages = Config.Flux.GetLanguages();

		// download fr data
		yield return CoroutineObject.GetInstance().StartCoroutine(DownloadLanguage("fr"));

		// GetLanguages returns a new list, so removing "fr" here affects only this loop and stops
		// "fr" from being downloaded twice. Only the first "fr" entry is removed.
		languages.Remove("fr");


		for (int a = 0; a < languages.Count; ++a) {
			yield return CoroutineObject.GetInstance().StartCoroutine(DownloadLanguage(languages[a]));
		}

	}

	private static IEnumerator DownloadLanguage(string language = "fr") {
		// noError is static and DownloadFiles only ANDs results into it, so it must start true for
		// each language.
		noError = true;
		LoadingManager.SetInfo("Chargements des langues (" + language + ")");


		// preprare target folder to put and erease datas
		string jsonDirPath = Path.Combine(Application.streamingAssetsPath, "json-" + language);
		Directory.CreateDirectory(jsonDirPath);

		// get urls
		List<string> urls = Config.Flux.GetDataUrl(language);
		if (urls.Count == 0) {
			// no data source > stop
			yield break;
		}



		yield return null;

		// on a demo machine, download only if no files are already in jsonDirPath
		if (!Config.IsDemoMachine() || Directory.GetFiles(jsonDirPath).Length == 0) {
			yield return CoroutineObject.GetInstance()
				.StartCoroutine(DownloadFiles(jsonDirPath, urls));
		} else {
			noError = false;
		}

		// date du jour avec le format de date utilisé
		string currentDate = DateTime.Now.ToString("yyyyMMdd");

		// When any download failed, nothing is deleted, so earlier files stay next to today's
		// partial set.
		List<string> deleteFileList = new List<string>();
		foreach (string filePath in Directory.GetFiles(jsonDirPath)) {
			// Si le fichier ne contient pas la date du jour, on le supprime
			if (!Path.GetFileName(filePath).StartsWith(currentDate) && noError) {
				deleteFileList.Add(filePath);
			}
		}

		int cpt;
		for (cpt = 0; cpt < deleteFileList.Count; cpt++) {
			File.Delete(deleteFileList[cpt]);
		}
	}

	private static IEnumerator DownloadFiles(string dirTarget, List<string> urls) {
		LoadingManager.isDownloading = true;

		int lTimeout = 60;
		if (Directory.GetFiles(dirTarget).Length == 0) {
			// Timeout is in seconds. With an empty folder there is nothing to fall back on, so the
			// request waits as long as it takes. Otherwise it gives up after 60 seconds.
			lTimeout = int.MaxValue; //First time user is expected to wait
		}

		int i = 0;
		while (i < urls.Count) {
			// Quote characters are stripped from the URL, and the cleaned value is written back
			// into the caller's list.
			urls[i] = urls[i].Replace("\"", string.Empty);

			LoadingManager.SetInfo("Téléchargements des données (00%)");
			yield return null;
			UnityWebRequest www = UnityWebRequest.Get(urls[i]);

			// Si premier téléchargement, on attend jusqu'a la fin du
			// TimeOut coté serveur
			www.timeout = lTimeout;
			UnityWebRequestAsyncOperation waiter = www.SendWebRequest();
			while (!waiter.isDone) //test for progress but waitfor
			{
				LoadingManager.SetInfo("Téléchargements des données ("
				                       + waiter.progress.ToString("00%")
				                       + ")");

				yield return null;
			}

			// A single failed URL makes noError false for the whole language, which keeps the old
			// files.
			noError &= www.result == UnityWebRequest.Result.Success;

			string date = DateTime.Now.ToString("yyyyMMdd");
			// The index ties each file to its URL's position. For example, the third URL is
			// written as <date>_data_2.json and replaces the same-day file with that name.
			string filename = date + "_data_" + i + ".json";
			if (www.result == UnityWebRequest.Result.Success) {
				LoadingManager.SetInfo("Ecritures des fichiers");
				yield return null;
				Stopwatch lStopWatch = new Stopwatch();
				lStopWatch.Start();
				File.WriteAllText(Path.Combine(dirTarget, filename)
					, www.downloadHandler.text);
				lStopWatch.Stop();
				Debug.Log("Ecritures des fichiers : "
				                  + lStopWatch.ElapsedMilliseconds
				                  + "ms");
				yield return null;
			} else {
				Debug.LogError("erreur lors du chargement du fichier de "
				               + "données " + urls[i] + " : " + www.error);
			}

			// Each request is disposed before the next one starts, whether it succeeded or not.
			www.Dispose();
			i++;

		}

		LoadingManager.isDownloading = false;
	}
}
