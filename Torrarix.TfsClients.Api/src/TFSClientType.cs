namespace Torrarix.TfsClients.Api
{
	/// <summary>
	/// None comes last, so it is not the default; a zeroed field reads as TFS2012.
	/// </summary>
	public enum TFSClientType
	{
		TFS2012,
		TFS2013,
        TFS2015,
        TFS2017,
        TFSVSO,
        /// <summary>Git loose source: the Azure DevOps REST client.</summary>
        GitClient,
		None,
	}
}
