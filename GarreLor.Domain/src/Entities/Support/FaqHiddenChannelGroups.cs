namespace GarreLor.Domain.Entities.Support;

/// <summary>
/// FAQ 답변이 숨겨지는 플랫폼·결제 경로 플래그.
/// DB는 <see cref="Faqs.HiddenChannelGroups"/>에 이 비트마스크 값 또는 
/// "Web|NoPurchase" 형식의 문자열로 저장됩니다(EF 초기 데이터와 UI 셀렉터 렌더링에 사용).
/// </summary>
[System.Flags]
public enum FaqHiddenChannelGroups
{
    /// <summary>
    /// Parse returns this when no token can be read.
    /// </summary>
    None = 0,
    /// <summary>서버 호스팅 웹(React·Blazor 등) — GarreLor 자체 결제만 가능.</summary>
    Web = 1 << 0,
    /// <summary>
    /// Legacy: 인앱 빌링(Android/iOS/macOS 통합).
    /// 2026-08-09 임시 분리(단기 안전 가드) — <see cref="GooglePlay"/>/
    /// <see cref="AppleIos"/>/<see cref="AppleMac"/> 3개로 갈라져 이 플래그는 사실상 사용되지 않습니다.
    /// 이미 저장된 옛 값이 역직렬화에서 어색하게 뒤섞이지 않도록 비트 자리(1 &lt;&lt; 1)는 reserved로 유지합니다.
    /// </summary>
    [System.Obsolete("Retired 2026-08-09 — split into GooglePlay/AppleIos/AppleMac. Bit 1 (value 2) reserved so a stale persisted value still round-trips; the FaqRepository channel switch never produces this anymore.")]
    StoreBilling = 1 << 1,
    /// <summary>무료 경로(무료/리워드)만 필터 — 유료 답변 비활성화.</summary>
    NoPurchase = 1 << 2,
    /// <summary>Android PC/브라우저 도우미로 여는 경우(OS=Android + 구매경로=웹).</summary>
    OpenAndroid = 1 << 3,
    /// <summary>네이티브(스토어) Android 앱 또는 Google Play 결제 경로 — 구글 호스트 스토어 인앱 결제 채널.</summary>
    GooglePlay = 1 << 4,
    /// <summary>네이티브(스토어) iOS 앱 또는 Apple App Store(iOS) 결제.</summary>
    AppleIos = 1 << 5,
    /// <summary>네이티브(스토어) macOS 앱 또는 Apple App Store(macOS·Mac Catalyst) 결제.</summary>
    AppleMac = 1 << 6,
    /// <summary>Windows/GOG 스토어 호스팅(네이티브 프론트 등) — GarreLor 결제 미지원.</summary>
    Windows = 1 << 7
}

/// <summary>
/// 숨김 그룹 문자열 표현을 안전하게 비트마스크 플러그로 치환합니다.
/// </summary>
/// <remarks>
/// <para>2026-08-09 임시 분리: <c>StoreBilling</c> 하나를 <c>GooglePlay</c> /
/// <c>AppleIos</c> / <c>AppleMac</c> 세 개로 나누면서, 이제 정기용 숫자 값 전체를 하드코딩하면
/// DB(SqlServer) 에 저장된 예전 값(StoreBilling=2 등)이 마구 뒤섞이는 문제가 있습니다.</para>
/// <para>따라서 FAQ(도움말) 시더와 임시 마이그레이션은 오직 이 파서가 인식하는 <b>문자열 이름</b>
/// (예: "Web", "Windows", "StoreBilling", "GooglePlay") 만 사용해야 합니다.</para>
/// <para>이 메소드는 다음을 처리합니다.
/// <list type ="bullet">
/// <item><description>정수 값: "2" (2는 예전 StoreBilling 비트)</description></item>
/// <item><description>ToString() 기본값: "Web, NoPurchase", "GooglePlay, AppleIos" 등 (쉼표+공백)</description></item>
/// <item><description>컨벤션 구분자: "Web|NoPurchase", "GooglePlay|AppleIos|AppleMac" (| 또는 ,)</description></item>
/// </list>
/// 각 토큰은 대소문자를 구분하지 않으며, 하나라도 파싱에 실패하면 해당 토큰은 버립니다
/// (잘못된 토큰이 전체 숨김을 망치지 않도록).</para>
/// </remarks>
public static class FaqHiddenChannelGroupsParser
{
    /// <summary>
    /// 저장된 문자열을 비트마스크로 변환합니다.
    /// 비어 있거나 파싱 불가한 토큰은 무시되어, None 또는 파싱된 비트만 OR됩니다.
    /// </summary>
    public static FaqHiddenChannelGroups Parse(string? raw)
    {
        // Null, empty or whitespace-only input means nothing is hidden.
        if (string.IsNullOrWhiteSpace(raw))
        {
            return FaqHiddenChannelGroups.None;
        }

        FaqHiddenChannelGroups result = FaqHiddenChannelGroups.None;
        // Splitting on both '|' and ',' lets the "Web|NoPurchase" form and the ToString() form
        // "Web, NoPurchase" read the same. TrimEntries drops the space after the comma, and
        // RemoveEmptyEntries skips doubled or trailing separators.
        string[] tokens = raw.Split(
            new[] { '|', ',' },
            System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);

        // A token that fails to parse is skipped instead of failing the whole value, so the
        // readable tokens still take effect.
        foreach (string token in tokens)
        {
            // Enum.TryParse accepts both member names and numeric text, so "2" sets the
            // StoreBilling bit and "3" sets Web and StoreBilling together. A retired name such as
            // "StoreBilling" still parses.
            if (System.Enum.TryParse(token, ignoreCase: true, out FaqHiddenChannelGroups bit))
            {
                // OR-ing makes duplicate tokens harmless, so "Web|web" gives the same value as
                // "Web".
                result |= bit;
            }
        }

        return result;
    }
}
