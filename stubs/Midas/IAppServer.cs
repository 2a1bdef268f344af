// Stand-in for the IAppServer interface of the MIDAS type library that the desktop client's
// runtime ships as COM; it holds only the members that KBiHmoda implements.
namespace Midas
{
    /// <summary>
    /// The MIDAS data-provider interface through which the client reads and writes datasets.
    /// </summary>
    public interface IAppServer
    {
        /// <summary>Applies the changes in Delta to the provider's data.</summary>
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        /// <summary>Reads up to Count records from the provider.</summary>
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);

        /// <summary>Sends Data to the provider and returns its answer.</summary>
        object AS_DataRequest(string ProviderName, object Data);

        /// <summary>Names the providers that the server offers.</summary>
        object AS_GetProviderNames();

        /// <summary>Returns the provider's parameters.</summary>
        object AS_GetParams(string ProviderName, ref object OwnerData);

        /// <summary>Returns the record that Row names.</summary>
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        /// <summary>Runs CommandText on the provider.</summary>
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
