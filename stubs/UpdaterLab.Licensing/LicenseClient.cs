// Stand-in for the maker's UpdaterLab.Licensing client, which no registry serves. It stands for a
// licence server that always refuses: every call fails with the same message and no session is
// ever made, so the program cannot get past its sign-in with it.
namespace UpdaterLab.Licensing;

public sealed record LicenseResult(bool Success, string Message);

public sealed class LicenseSession
{
    public string UserId { get; init; } = string.Empty;
    public string? LicenseName { get; init; }
    public DateTimeOffset? StartsAt { get; init; }
    public DateTimeOffset? ExpiresAt { get; init; }
    public DateTimeOffset LastValidatedAt { get; init; }
}

public sealed class LicenseClient : IDisposable
{
    private static readonly LicenseResult Refused = new(false, "라이선스 서버를 사용할 수 없어 로그인과 라이선스 확인을 할 수 없습니다.");

    public LicenseClient(string productId, string productName)
    {
    }

    public LicenseSession? CurrentSession => null;

    public Task<LicenseResult> RestoreAsync() => Task.FromResult(Refused);

    public Task<LicenseResult> LoginAsync(string userId, string password) => Task.FromResult(Refused);

    public Task<LicenseResult> ValidateAsync(CancellationToken cancellationToken = default) => Task.FromResult(Refused);

    public void Dispose()
    {
    }
}
