using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValviMex.CloudConnectivity.Abstract;

namespace ValviMex.eConnect.MobileClientApi
{
	/// <summary>
	/// Sends a request object to the server: its [Url] gives path and method, its [Query]
	/// properties the query string and its [Body] properties a JSON object as the body.
	/// </summary>
	internal class Rest : IDisposable
	{
		public Action invalidSSLAction;

		ICloudConnectivity cloudConnectivity;
		string baseUrl;
		HttpClient httpClient;

		public Rest(ICloudConnectivity cloudConnectivity, string baseUrl, string userAgent)
		{
			this.cloudConnectivity = cloudConnectivity;
			this.baseUrl = baseUrl.TrimEnd('/');

			var handler = new HttpClientHandler();
			// A certificate with any error is reported and then refused.
			handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
			{
				if (errors == SslPolicyErrors.None)
				{
					return true;
				}

				invalidSSLAction?.Invoke();
				return false;
			};
			httpClient = new HttpClient(handler);
			httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
		}

		public async Task<T> GetJsonResultAsync<T>(object request, CancellationToken token)
		{
			string content = await SendAsync(request, token);

			T result;
			try
			{
				result = JsonConvert.DeserializeObject<T>(content);
			}
			catch (JsonException e)
			{
				throw new ResponseParsingException(string.Format("Cannot parse response into {0}: {1}", typeof(T).Name, e.Message));
			}

			// An empty body gives null, which is no result either.
			if (result == null)
			{
				throw new ResponseParsingException(string.Format("Cannot parse response into {0}: empty response", typeof(T).Name));
			}

			return result;
		}

		/// <summary>
		/// Sends with the method of the request's [Url], which need not be POST, and drops the
		/// answer's body.
		/// </summary>
		public Task PostVoidAsync(object request, CancellationToken token)
		{
			return SendAsync(request, token);
		}

		/// <summary>
		/// Returns the body of a successful answer.
		/// </summary>
		private async Task<string> SendAsync(object request, CancellationToken token)
		{
			if (cloudConnectivity.NetworkAccess != NetworkAccess.Internet)
			{
				throw new NoInternetAccessException();
			}

			var url = request.GetType().GetCustomAttribute<UrlAttribute>();
			var method = url.Method == InternalHttpMethod.Patch ? HttpMethod.Patch : HttpMethod.Post;

			using (var message = new HttpRequestMessage(method, baseUrl + url.Path + BuildQuery(request)))
			{
				message.Content = new StringContent(BuildBody(request).ToString(Formatting.None), Encoding.UTF8, "application/json");

				using (var response = await httpClient.SendAsync(message, token))
				{
					string content = await response.Content.ReadAsStringAsync(token);
					if (!response.IsSuccessStatusCode)
					{
						throw CreateFailure(response.StatusCode, content);
					}

					return content;
				}
			}
		}

		/// <summary>
		/// A body that reads as an ErrorResponse gives FailedRequestException; any other body gives
		/// HttpResponseException.
		/// </summary>
		private static Exception CreateFailure(HttpStatusCode statusCode, string content)
		{
			ErrorResponse errorResponse = null;
			try
			{
				errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(content);
			}
			catch (JsonException)
			{
			}

			if (errorResponse == null)
			{
				return new HttpResponseException(string.Format("Status code: {0}({1}), Content: {2}", statusCode, (int)statusCode, content));
			}

			return new FailedRequestException(statusCode, errorResponse);
		}

		/// <summary>
		/// "?key=value&amp;..." from the [Query] properties, or empty when there are none.
		/// </summary>
		private static string BuildQuery(object request)
		{
			var values = new List<string>();
			foreach (var property in request.GetType().GetProperties())
			{
				var attribute = property.GetCustomAttribute<QueryAttribute>();
				if (attribute == null)
				{
					continue;
				}

				string value = Convert.ToString(property.GetValue(request), CultureInfo.InvariantCulture) ?? "";
				values.Add(Uri.EscapeDataString(attribute.Key ?? property.Name) + "=" + Uri.EscapeDataString(value));
			}

			return values.Count == 0 ? "" : "?" + string.Join("&", values);
		}

		/// <summary>
		/// One field per [Body] property, named by its Key (else the property name); an Ignore
		/// property gets no field of its own, and the [Body] fields of its value join this body.
		/// </summary>
		private static JObject BuildBody(object source)
		{
			var body = new JObject();
			foreach (var property in source.GetType().GetProperties())
			{
				var attribute = property.GetCustomAttribute<BodyAttribute>();
				if (attribute == null)
				{
					continue;
				}

				var value = property.GetValue(source);
				if (attribute.Ignore)
				{
					if (value != null && HasBodyProperties(value))
					{
						body.Merge(BuildBody(value));
					}
					continue;
				}

				body[attribute.Key ?? property.Name] = ToToken(value);
			}

			return body;
		}

		private static bool HasBodyProperties(object value)
		{
			return value.GetType().GetProperties().Any(property => property.GetCustomAttribute<BodyAttribute>() != null);
		}

		/// <summary>
		/// An object with [Body] properties of its own becomes a nested object, a list an array of
		/// its items, and anything else the plain JSON value.
		/// </summary>
		private static JToken ToToken(object value)
		{
			if (value == null)
			{
				return JValue.CreateNull();
			}

			if (HasBodyProperties(value))
			{
				return BuildBody(value);
			}

			if (value is IEnumerable items && !(value is string))
			{
				var array = new JArray();
				foreach (var item in items)
				{
					array.Add(ToToken(item));
				}

				return array;
			}

			return JToken.FromObject(value);
		}

		public void Dispose()
		{
			httpClient.Dispose();
		}
	}
}
