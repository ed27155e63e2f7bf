/*
 * Looks up contacts in a Mautic CRM through a contact service and turns the JSON it returns into
 * MauticContact objects. Each lookup (by email, by external IP and device fingerprint, or by id)
 * gets raw JSON from the service, and funcGetMauticData then fills a contact from it by
 * reflection. The date, fields, tags and do-not-contact readers each try the JSON in two shapes:
 * wrapped in a child token (read through First) or as the contact object itself. Any read that
 * fails is swallowed and yields an empty value, while failures from the service itself are
 * rethrown to the caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Monitor {
	/// <summary>
	/// Abstract base whose protected helpers give derived classes a shared way to look up contacts
	/// and map them into MauticContact.
	/// </summary>
	public abstract class clsAbsMautic {

		#region Get Service

		/// <summary>
		/// Builds a new HTTP provider and contact service on every call, using the proxy from
		/// clsWebProxy, so every search and id lookup below goes through a fresh client.
		/// </summary>
		protected MauticApiClient.Net.ContactService funcGetService() {
			IWebProxy mauticProxy = clsWebProxy.funcGetWebProxy();
			// The CRM address is the "MauticUrl" setting of the registry, or the vendor's CRM
			string urlMautick = clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("MauticUrl"), @"https://marketing.example/api/");
			string userMautick = @"<MAUTIC_USER>";
			string secretMautick = @"<MAUTIC_SECRET>";
			MauticApiClient.Net.HttpClientProvider httpClientProvider = new MauticApiClient.Net.HttpClientProvider(urlMautick, userMautick, secretMautick, mauticProxy);
			var service = new MauticApiClient.Net.ContactService(httpClientProvider);
			return service;
		}

		#endregion

		#region Funções Auxiliares

		/// <summary>
		/// Pega a primeira parte de um nome completo
		/// </summary>
		/// <param name="pFullName"></param>
		/// <returns></returns>
		protected string funcGetFirstName(string pFullName) {
			if(string.IsNullOrEmpty(pFullName)) {
				return string.Empty;
			} else {
				clsFunction.funcGetValue(pFullName);
				// Splits on single spaces only, so "Ana Maria Souza" gives "Ana", and a leading
				// space gives an empty first part.
				return pFullName.Split(' ').First();
			}
		}

		/// <summary>
		/// Pega a última parte de um nome completo
		/// </summary>
		/// <param name="pFullName"></param>
		/// <returns></returns>
		protected string funcGetLastName(string pFullName) {
			if(string.IsNullOrEmpty(pFullName)) {
				return string.Empty;
			} else {
				clsFunction.funcGetValue(pFullName);

				String[] strArray = pFullName.Split(' ');
				strArray.First().ToString();

				// Joins every part after the first with spaces and trims the result: "Ana Maria
				// Souza" gives "Maria Souza", and a single word gives an empty string.
				int x = 0;
				string lastName = string.Empty;
				foreach(string str in strArray) {
					x++;
					if(x > 1) {
						lastName = lastName + str + " ";
					}
				}

				lastName = lastName.Trim();
				return lastName;
			}
		}

		/// <summary>
		///  Compara se email do Mautic é diferente do email do Monitor
		/// </summary>
		/// <param name="pMauticContact"></param>
		/// <param name="pMauticMonitor"></param>
		/// <returns></returns>
		protected bool funcIsEmailEqual(MauticContact pMauticContact, Configuration pMauticMonitor) {
			if(pMauticContact == null) {
				pMauticContact = new MauticContact();
			}
			if(pMauticMonitor == null) {
				pMauticMonitor = new Configuration();
			}

			string emailMautic = clsFunction.funcGetValue(pMauticContact.email);
			string emailMonitor = clsFunction.funcGetValue(pMauticMonitor.UserEmail);

			// When the Monitor email is empty but Mautic has one, the two count as equal and this
			// returns true; both empty also ends in true at the bottom.
			if(string.IsNullOrEmpty(emailMonitor) && !string.IsNullOrEmpty(emailMautic)) {
				return true;
			}

			if(!emailMautic.Equals(emailMonitor)) {
				return false;
			}

			return true;
		}

		#endregion

		#region Busca Contato

		protected dynamic funcGetContactBySearch(string pSearchParameter) {
			try {
				List<JToken> allItens = new List<JToken>();

				// Asks only for the first page, with at most 100 contacts starting at offset 0, so
				// anything beyond that page is never returned.
				var response = funcGetService().GetList(pSearchParameter, 100, 0);
				int total = response.SelectToken("total");

				var itens = response.SelectToken("contacts").Children();

				allItens.AddRange(itens);

				return allItens;

			} catch {
				throw;
			}
		}

		/// <summary>
		/// Tries four lookups in order (wrapped dateModified, direct dateModified, wrapped
		/// dateAdded, direct dateAdded) and returns the first that is non-empty; it returns an
		/// empty string if all of them fail.
		/// </summary>
		protected string funcGetMauticDateModified(dynamic pJsonData) {
			string dateModified = string.Empty;

			try {
				dateModified = pJsonData.First["dateModified"];
			} catch {
				dateModified = string.Empty;
			}

			if(!string.IsNullOrEmpty(dateModified)) {
				return dateModified;
			} else {
				try {
					dateModified = pJsonData["dateModified"];
				} catch {
					dateModified = string.Empty;
				}
			}

			if(!string.IsNullOrEmpty(dateModified)) {
				return dateModified;
			} else {
				try {
					dateModified = pJsonData.First["dateAdded"];
				} catch {
					dateModified = string.Empty;
				}

				if(!string.IsNullOrEmpty(dateModified)) {
					return dateModified;
				} else {
					try {
						dateModified = pJsonData["dateAdded"];
					} catch {
						dateModified = string.Empty;
					}
				}
			}

			return dateModified;
		}

		/// <summary>
		/// pClassData is filled in place, so properties whose JSON value is missing or empty keep
		/// whatever value they already had.
		/// </summary>
		protected MauticContact funcGetMauticData(dynamic pJsonData, MauticContact pClassData) {
			PropertyInfo[] itemProperty = typeof(MauticContact).GetProperties();

			pClassData.DateModified = funcGetMauticDateModified(pJsonData);
			var jsonFields = funcGetMauticFields(pJsonData);

			foreach(PropertyInfo item in itemProperty) {
				if(!item.Name.Equals("SearchType")
				&& !item.Name.Equals("MauticJson")
				&& !item.Name.Equals("DateModified")
				&& !item.Name.Equals("doNotContact")) {

					try {
						string field = (string)jsonFields[item.Name];
					} catch {
						jsonFields.Add(item.Name);
					}

					// A missing key reads as null and is skipped, and any cast or SetValue failure
					// is swallowed, so only non-empty string values are copied.
					try {
						string property = (string)jsonFields[item.Name];
						if(!string.IsNullOrEmpty(property)) {
							item.SetValue(pClassData, property);
						}
					} catch {

					}
				}
			}
			pClassData.MauticJson = pJsonData;

			return pClassData;
		}

		/// <summary>
		/// Falls back from wrapped fields.all, to direct fields.all, to the data itself when it can
		/// be indexed by "id", and finally to an empty JObject, so callers never get null.
		/// </summary>
		protected JObject funcGetMauticFields(dynamic pJsonData) {
			JObject jObject = new JObject();
			try {
				jObject = pJsonData.First["fields"]["all"];
			} catch {
				jObject = null;
			}

			if(jObject == null) {
				try {
					jObject = pJsonData["fields"]["all"];
				} catch {
					jObject = null;
				}
			}

			//try get json
			if(jObject == null) {
				try {
					var id = pJsonData["id"];
					jObject = pJsonData;
				} catch {
					jObject = null;
				}
			}

			if(jObject == null) {
				jObject = new JObject();
			}

			return jObject;
		}

		protected string funcGetMauticTags(dynamic pJsonData) {
			JArray tagsArray = new JArray();
			string tagsStr = string.Empty;

			try {
				tagsArray = pJsonData.First["tags"];
			} catch {
				tagsArray = null;
			}

			if(tagsArray == null) {
				try {
					tagsArray = pJsonData["tags"];
				} catch {
					tagsArray = null;
				}
			}

			// A plain string value for "tags" is returned as it is.
			if(tagsArray == null) {
				try {
					tagsStr = pJsonData["tags"];
				} catch {
					tagsStr = null;
				}
			}

			if (!string.IsNullOrEmpty(tagsStr)) {
				return tagsStr;
            }

			// Joins the "tag" member of each entry, so [{tag:"a"},{tag:"b"}] gives "a, b"; if no
			// array was found, the loop over null throws and the result is empty.
			try {
				foreach (var tag in tagsArray) {
					if(string.IsNullOrEmpty(tagsStr)) {
						tagsStr = tag["tag"].ToString();
					} else {
						tagsStr = tagsStr + ", " + tag["tag"];
					}
				}
			} catch {
				tagsStr = string.Empty;
				return tagsStr;
			}

			return tagsStr;
		}

		/// <summary>
		/// Works like funcGetMauticTags but reads "doNotContact" and joins each entry's "id"
		/// instead of "tag".
		/// </summary>
		protected string funcGetDoNotContact(dynamic pJsonData) {
			JArray tagsArray = new JArray();
			string tagsStr = string.Empty;

			try {
				tagsArray = pJsonData.First["doNotContact"];
			} catch {
				tagsArray = null;
			}

			if(tagsArray == null) {
				try {
					tagsArray = pJsonData["doNotContact"];
				} catch {
					tagsArray = null;
				}
			}

			if(tagsArray == null) {
				try {
					tagsStr = pJsonData["doNotContact"];
				} catch {
					tagsStr = null;
				}
			}

			if(!string.IsNullOrEmpty(tagsStr)) {
				return tagsStr;
			}

			try {
				foreach(var tag in tagsArray) {
					if(string.IsNullOrEmpty(tagsStr)) {
						tagsStr = tag["id"].ToString();
					} else {
						tagsStr = tagsStr + ", " + tag["id"];
					}
				}
			} catch {
				tagsStr = string.Empty;
				return tagsStr;
			}

			return tagsStr;
		}

		/// <summary>
		/// Busca usuário pelo email
		/// Caso não encontre retorna novo MauticContact
		/// </summary>
		/// <param name="pEmail"></param>
		/// <returns></returns>
		protected MauticContact funcGetContactByEmail(string pEmail) {
			try {
				MauticContact mauticContact = new MauticContact();

				string parametersSearch = "email:" + pEmail;
				var response = funcGetContactBySearch(parametersSearch);

				// The same contact object is refilled by each result until one has an email
				// exactly equal to pEmail. If none matches, it holds data merged from every
				// result, and if there are no results it stays new.
				foreach(var item in response) {
					mauticContact = funcGetMauticData(item, mauticContact);
					if(mauticContact.email.Equals(pEmail)) {
						break;
					}
				}

				mauticContact.SearchType = MauticContact.enSearchType.ByEmail;
				return mauticContact;
			} catch {
				throw;
			}
		}

		/// <summary>
		/// Busca usuário genérico pelo IP
		/// Caso não encontre registro ou encontre mais de um registro retorna novo MauticContact
		/// </summary>
		/// <returns></returns>
		protected MauticContact funcGetContactByGeneric() {
			try {
				MauticContact mauticContact = new MauticContact();

				string serialNumber = clsFingerPrint.Value();
				string parametersSearch = "ip:" + clsFunction.funcGetExternalIp();
				var response = funcGetContactBySearch(parametersSearch);

				int counter = 0;
				// Stops at the first contact whose monitor_serial_number equals this device's
				// fingerprint and marks it BySerialNumber.
				foreach(var item in response) {
					mauticContact = funcGetMauticData(item, mauticContact);

					if(serialNumber.Equals(mauticContact.monitor_serial_number)) {
						mauticContact.SearchType = MauticContact.enSearchType.BySerialNumber;
						return mauticContact; //Retorno caso já exista nro de série cadastrado em um contato e versão Genérica
					}
					counter++;
				}

				mauticContact.SearchType = MauticContact.enSearchType.ByIpAddress;
				// With no serial match, a single IP result is returned as ByIpAddress. Zero
				// results or several (for example 3) give a new empty contact, which discards the
				// merged data.
				if(counter == 1) {
					return mauticContact; //Retorno caso já exista apenas um contato e Genérico
				}

				return new MauticContact(); ;

			} catch {
				throw;
			}
		}


		/// <summary>
		/// Busca usuário pelo id
		/// Caso não encontre retorna novo MauticContact
		/// </summary>
		/// <param name="pId"></param>
		/// <returns></returns>
		protected MauticContact funcGetContactById(string pId) {
			try {
				MauticContact mauticContact = new MauticContact();

				// The GetById response is mapped directly, so the mapping helpers' fallback to the
				// unwrapped shape is what reads it.
				var response = funcGetService().GetById(pId);
				mauticContact = funcGetMauticData(response, mauticContact);

				return mauticContact;

			} catch {
				throw;
			}
		}

		#endregion
	}
}
