/*
 * Calls the member endpoints of a remote HTTP service, and each public method follows the same
 * steps. It builds a request with the inherited CreateRequestMessage, sends it through the
 * inherited HttpClient, then either parses the body into a model or throws the exception returned
 * by CreateServiceClientExceptionAsync. The class holds no fields of its own, so everything the
 * calls share comes from the configuration handed to the base constructor. Most bodies are JSON
 * written by ObjectContent with the shared JSON_MEDIA_TYPE_FORMATTER. Login and suspend instead
 * post form-encoded fields. Registration and member changes pass a specific error model type to
 * the exception builder, while every other call uses the non-generic form.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public class MemberServicesClient : BaseServicesClient, IMemberServicesClient
    {
        public MemberServicesClient(IServiceClientConfig config) : base(config) {}

        /// <summary>
        /// Credentials go in request headers, and the form body carries only rememberMe, whose
        /// value comes from bool.ToString() and so is "True" or "False". This is the only call in
        /// the class that passes the trailing true, false arguments to CreateRequestMessage.
        /// </summary>
        public async Task<MemberBasicDataModel> LoginAsync(string username, string password, bool rememberMe)
        {
            var loginMessage = CreateRequestMessage(HttpMethod.Post, "MemberServices/login", message =>
            {
                message.Headers.Add("username", username);
                // The password is sent as Base64 of its UTF-8 bytes, so "ab" becomes "YWI=".
                // Characters outside ASCII become several UTF-8 bytes before encoding.
                message.Headers.Add("password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
                message.Content = new FormUrlEncodedContent(new Dictionary<string, string>()
                {
                    { "rememberMe", rememberMe.ToString() }
                });
            }, true, false);
            // ConfigureAwait(false) lets the continuation resume without the caller's
            // synchronization context, and every send and parse below repeats this pattern.
            var response = await HttpClient.SendAsync(loginMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberBasicDataModel>(response).ConfigureAwait(false);
            }
            else
            {
                // Any non-success status is turned into a thrown exception; the string names the
                // calling method so the exception shows where it came from.
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.LoginAsync()").ConfigureAwait(false);
            }
        }

        public async Task LogoutAsync()
        {
            // Logout is a POST with no body, and a successful response is not read.
            var logOutMessage = CreateRequestMessage(HttpMethod.Post, "MemberServices/logOut");
            var response = await HttpClient.SendAsync(logOutMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.LogoutAsync()").ConfigureAwait(false);
            }
        }

        public async Task<MemberBasicDataModel> RegistrationAsync(RegistrationRequestModel model)
        {
            // A null model is rejected before any request is built or sent.
            if (model == null)
            {
                throw new ArgumentNullException("Argument 'model' cannot be null");
            }

            var registrationMessage = CreateRequestMessage(HttpMethod.Post, "MemberServices/members", message =>
            {
                // The whole registration model is serialized as the JSON body.
                message.Content = new ObjectContent<RegistrationRequestModel>(model, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(registrationMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberBasicDataModel>(response).ConfigureAwait(false);
            }
            else
            {
                // The generic overload is given RegistrationValidationErrorModel as the shape of
                // the error body, whereas most calls here use the non-generic form.
                throw await CreateServiceClientExceptionAsync<RegistrationValidationErrorModel>(response, "MemberServicesClient.RegistrationAsync()").ConfigureAwait(false);
            }
        }

        public async Task<MemberBasicDataModel> ChangeMemberAsync(long memberId, ChangeDataRequestModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("Argument 'model' cannot be null");
            }

            // The member id goes in the path and the changed fields go in the JSON body. The
            // response is parsed as the member's basic data.
            var changeMemberMessage = CreateRequestMessage(HttpMethod.Put, $"MemberServices/members/{memberId}", message =>
            {
                message.Content = new ObjectContent<ChangeDataRequestModel>(model, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(changeMemberMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberBasicDataModel>(response).ConfigureAwait(false);
            }
            else
            {
                // Failures are built with ChangeValidationErrorModel as the error shape, mirroring
                // registration.
                throw await CreateServiceClientExceptionAsync<ChangeValidationErrorModel>(response, "MemberServicesClient.ChangeMemberAsync()").ConfigureAwait(false);
            }
        }

        public async Task<MemberBasicDataModel> ChangePasswordAsync(long memberId, string password, string oldPassword = null)
        {
            // IsNullOrEmpty means both null and "" throw here before any request; oldPassword may
            // stay null and is sent as given.
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password cannot be empty");
            }

            // This overload names the member in the path, for example memberId 42 gives
            // "MemberServices/members/42/password".
            var changePasswordMessage = CreateRequestMessage(HttpMethod.Put, $"MemberServices/members/{memberId}/password", message =>
            {
                message.Content = new ObjectContent<PasswordChangeInputModel>(new PasswordChangeInputModel()
                {
                    oldPassword = oldPassword,
                    password = password
                }, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(changePasswordMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberBasicDataModel>(response).ConfigureAwait(false);
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.ChangePasswordAsync()").ConfigureAwait(false);
            }
        }

        public async Task<MemberBasicDataModel> ChangePasswordAsync(PasswordChangeInputModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("Argument 'model' cannot be null");
            }

            // This overload's URL carries no member id, so the caller supplies oldPassword and
            // password inside the model and no member is named by this client.
            var changePasswordMessage = CreateRequestMessage(HttpMethod.Put, $"MemberServices/members/password", message =>
            {
                message.Content = new ObjectContent<PasswordChangeInputModel>(model, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(changePasswordMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberBasicDataModel>(response).ConfigureAwait(false);
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.ChangePasswordAsync()").ConfigureAwait(false);
            }
        }


        public async Task<MemberBasicDataModel> GetMemberBasicDataAsync(long memberId)
        {
            // A GET with no body; the id only fills the path segment before "basic".
            var membersMessage = CreateRequestMessage(HttpMethod.Get, $"MemberServices/members/{memberId}/basic");
            var response = await HttpClient.SendAsync(membersMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberBasicDataModel>(response).ConfigureAwait(false);
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.GetMemberBasicDataAsync()").ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<ApplicationFormAnswerModel>> MemberAnswersAsync(long memberId)
        {
            var memberAnswersMessage = CreateRequestMessage(HttpMethod.Get, $"MemberServices/members/{memberId}/answers");
            var response = await HttpClient.SendAsync(memberAnswersMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var memberAnswersModel = await ParseResponseMessageAsync<MemberAnswersModel>(response).ConfigureAwait(false);
                // Only the applicationFormAnswers collection is returned, not the
                // MemberAnswersModel envelope around it.
                return memberAnswersModel.applicationFormAnswers;
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.MemberAnswersAsync()").ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<RequestModel>> MemberRequestsAsync(long memberId)
        {
            var memberRequestsMessage = CreateRequestMessage(HttpMethod.Get, $"MemberServices/members/{memberId}/request");
            var response = await HttpClient.SendAsync(memberRequestsMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The anonymous object passed as contentDefinition only fixes the expected JSON
                // shape, an object holding a requests array. Its empty array acts as a type
                // template, and the requests read below come from the returned object.
                var memberRequestsModel = await ParseAnonymousResponseMessageAsync(response, contentDefinition: new
                {
                    requests = new RequestModel[0]
                }).ConfigureAwait(false);

                // The ?. yields null instead of throwing when the parse gives no object.
                return memberRequestsModel?.requests;
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.MemberRequestsAsync()").ConfigureAwait(false);
            }
        }

        public async Task SetPrimaryMemberAsync(long memberId)
        {
            // A PUT with no body; the target member is given only by the path.
            var setPrimaryMemberMessage = CreateRequestMessage(HttpMethod.Put, $"MemberServices/members/{memberId}/mainMember");
            var response = await HttpClient.SendAsync(setPrimaryMemberMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.SetPrimaryMemberAsync()").ConfigureAwait(false);
            }
        }

        public async Task<MemberClubsModel> MemberClubsAsync(long memberId, int? clubCategoryId = null)
        {
            string separator = "&";
              // Building a dictionary and filtering it lets absent parameters vanish from the
              // query. With clubCategoryId null, int?.ToString() gives "", and the Where drops
              // that pair.
              var urlParameters = new Dictionary<string, string>()
                    {
                        { "clubCategoryId", clubCategoryId.ToString() }
                    }.Where(x => !string.IsNullOrEmpty(x.Value));

            // With clubCategoryId 5 the query is "clubCategoryId=5". With null it is empty, and
            // the URL still ends in "club?".
            var query = string.Join(separator, urlParameters.Select(x => $"{x.Key}={x.Value}"));

            var memberClubsMessage = CreateRequestMessage(HttpMethod.Get, $"MemberServices/members/{memberId}/club?{query}");
            var response = await HttpClient.SendAsync(memberClubsMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await ParseResponseMessageAsync<MemberClubsModel>(response).ConfigureAwait(false);
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.MemberClubsAsync()").ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<ChannelRestrictionModel>> ChannelRestrictionsAsync(long memberId)
        {
            var channelRestrictionsMessage = CreateRequestMessage(HttpMethod.Get, $"MemberServices/members/{memberId}/restriction");
            var response = await HttpClient.SendAsync(channelRestrictionsMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The list arrives inside a ChannelRestrictionsWrapperModel envelope; ?. returns
                // null when the parse gives no object.
                var memberChannelRestrictionsWrapperModel = await ParseResponseMessageAsync<ChannelRestrictionsWrapperModel>(response).ConfigureAwait(false);
                return memberChannelRestrictionsWrapperModel?.channelRestrictions;
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.ChannelRestrictionsAsync()").ConfigureAwait(false);
            }
        }

        public async Task SetChannelRestrictionsAsync(long memberId, IEnumerable<ChannelRestrictionModel> model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("Argument 'model' cannot be null");
            }
            var setChannelRestrictionsMessage = CreateRequestMessage(HttpMethod.Post, $"MemberServices/members/{memberId}/restriction", message =>
            {
                // The list is wrapped in the same envelope that ChannelRestrictionsAsync reads, so
                // restrictions read there can be sent back here unchanged.
                message.Content = new ObjectContent<ChannelRestrictionsWrapperModel>(new ChannelRestrictionsWrapperModel()
                {
                    channelRestrictions = model
                }, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(setChannelRestrictionsMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.SetChannelRestrictionsAsync()").ConfigureAwait(false);
            }
        }

        public async Task SuspendMemberAsync(long memberId, string reason)
        {
            var suspendMemberMessage = CreateRequestMessage(HttpMethod.Post, "MemberServices/members/suspend", message =>
            {
                // The member id travels as a form field rather than in the path, for example 42
                // becomes "memberId=42" alongside the reason field.
                message.Content = new FormUrlEncodedContent(new Dictionary<string, string>()
                {
                    { "memberId", memberId.ToString() },
                    { "reason", reason }
                });
            });
            var response = await HttpClient.SendAsync(suspendMemberMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MemberServicesClient.SuspendMemberAsync()").ConfigureAwait(false);
            }
        }
    }
}
