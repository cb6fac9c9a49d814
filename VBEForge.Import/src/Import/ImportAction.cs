/*
 * Names the four per-file outcomes a plan can assign; Skip means nothing is executed.
 */
namespace VBEForge.Import.Import;

/// <summary>1件のファイルに対する取り込み方法。</summary>
public enum ImportAction
{
    Add = 0,
    Replace = 1,
    UpdateDocument = 2,
    Skip = 3,
}
