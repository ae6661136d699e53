/*
 * Builds status replies from a StatusProvider: the connection status text and error text come from
 * the derived class, while site details, entitlements and collective-control notes are read from
 * the provider. Derived classes also supply the suspension state and reload behaviour.
 * ServiceError pairs an error kind with a message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Tokens;
using Shared.Extensions;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
namespace Shared.Service;

public abstract class ServiceConfigHandler : IServiceConfigHandler
{
	private readonly StatusProvider _statusProvider;
	
	protected ServiceConfigHandler(StatusProvider statusProvider)
	{
		_statusProvider = statusProvider;
	}
	
	public StatusResponseContract GetStatus(StatusContract statusContract)
	{
		var statusResponse = new StatusResponseContract { Status = GetConnectionStatus() };
		var error = GetError();
		if (!string.IsNullOrEmpty(error))
		{
			statusResponse.Errors = [error];
		}
			
		// Site details are added only while connected and when the caller did not turn details
		// off; a null contract counts as wanting details. An empty site list adds an error,
		// creating the error list if GetError gave none.
		if ((statusContract?.ShowDetails ?? true) && _statusProvider.ConnectionStatus.IsConnected())
		{
			statusResponse.SiteDetails = GetSiteDetails();
			if (!statusResponse.SiteDetails.Any())
			{
				statusResponse.Errors ??= [];
				statusResponse.Errors.Add("Not connected to any sites");
			}
		}

		if (TryGetExtraInformation(out var infos))
		{
			statusResponse.ExtraInformation = infos;
		}
		return statusResponse;
	}
	
	private List<SiteDetails> GetSiteDetails()
	{
		// A null site list from the session handler is treated as empty, giving no site details.
		return (_statusProvider.SessionDetailsHandler.Sites ?? []).Select(site => new SiteDetails
				{
					Name = site.Name,
					Gateway = site.Gateway,
					Connected = site.Connected,
					Entitlements = GetEntitlements(site.Name)
				})
				.ToList();
	}
	
	/// <summary>
	/// A null or empty site name matches every entry, so such a site lists the entitlements of all
	/// sites.
	/// </summary>
	private List<string> GetEntitlements(string siteName)
	{
		return _statusProvider.SessionDetailsHandler
			.SiteEntitlements.Where(p => string.IsNullOrEmpty(siteName) || p.Name == siteName)
			.SelectMany(siteEntitlement => siteEntitlement.Entitlements.Select(entitlement => entitlement.Name))
			.ToList();
	}
	
	private bool TryGetExtraInformation(out List<string> infos)
	{
		infos = [];
		var collectivesThatControlsClientProfile = _statusProvider.ProfilesControlledByAdminCollectives;
 		// A note is added when some collectives control the profile and either no current
 		// collective is known or the current one is among them, compared case-insensitively; the
 		// method returns whether any note was added.
 		if (collectivesThatControlsClientProfile.Any() && 
			(_statusProvider.CurrentCollective == null || collectivesThatControlsClientProfile.CaseInsensitiveContains(_statusProvider.CurrentCollective)))
		{
			infos.Add("Client profile configuration is controlled by Collective. Please use reload service command to re-claim control.");
		}

		return infos.Any();
	}

	protected abstract string GetConnectionStatus();
	protected abstract string GetError();
	public abstract bool Suspended { get; }

	public abstract Task ReloadAsync();
}

public class ServiceError<TErrorEnum>
	where TErrorEnum : new()
{
	public ServiceError(TErrorEnum errorType, string errorMessage)
	{
		ErrorType = errorType;
		ErrorMessage = errorMessage;
	}
	
	public TErrorEnum ErrorType { get; }
	public string ErrorMessage { get; }
}
