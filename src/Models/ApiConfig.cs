/*
 * Exposes fixed connection settings for a remote API, namely base address, client, tenant and
 * scope, as static read-only properties.
 */
namespace AldeZa.Models;

public sealed class ApiConfig
{
  private ApiConfig() {} // Prevent instantiation

  public static string BaseUrl { get; } = "https://api.service.example";
  public static string ClientId { get; } = "YOUR_CLIENT_ID";
  public static string TenantId { get; } = "YOUR_TENANT_ID";
  public static string ApiScope { get; } = "api://YOUR_API_APP_ID/.default";
}
