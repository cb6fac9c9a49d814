namespace VBEForge.Core.Common
{
    /// <summary>
    /// VBE Forge ブランドで表に出る製品情報。
    ///
    /// 製品ごとの値 (ProductName / アセンブリタイトル / GUID / MenuTag など)
    /// は各アドインプロジェクト側に残し、ここには共通ブランドの定数のみを置く。
    /// </summary>
    public static class ProductInfo
    {
        public const string SeriesName = "VBE Forge";
        public const string CompanyName = "サンプルソフト有限会社";
        public const string AuthorName = "山田太郎";
        public const string WebSiteUrl = "https://vendor.example";
        public const string Copyright = "Copyright (C) 2026 サンプルソフト有限会社";
    }
}
