/// <summary>
/// Product ids; AdsManager maps this SKU and sets AdsRemoved when it is bought.
/// </summary>
public class Constants
{
	public const string SKU_RemoveAdd = "remove_ads";
}
