/*
 * Turns the scanned files and the project's current components into an ImportPlan with one item
 * per file, in the order the files were given. All name comparisons ignore case. The first file
 * that claims a name is decided against the existing component of that name. Later files with the
 * same name are skipped, and their reason names the first file.
 */
using System.Collections.Generic;
using VBEForge.Core.Vbe;

namespace VBEForge.Import.Import;

public static class ImportPlanner
{
    public static ImportPlan CreatePlan(
        IReadOnlyList<SourceFile> files,
        IReadOnlyList<IVbeComponent> components,
        ImportOptions options)
    {
        if (files is null) throw new System.ArgumentNullException(nameof(files));
        if (components is null) throw new System.ArgumentNullException(nameof(components));
        if (options is null) throw new System.ArgumentNullException(nameof(options));

        var byName = new Dictionary<string, IVbeComponent>(System.StringComparer.OrdinalIgnoreCase);
        // If two components share a name, the later one overwrites the earlier one in this lookup.
        foreach (var component in components) byName[component.Name] = component;

        // 同名のファイルが複数ある場合、2件目以降は取り込まない。
        var claimed = new Dictionary<string, SourceFile>(System.StringComparer.OrdinalIgnoreCase);
        var items = new List<ImportPlanItem>(files.Count);

        foreach (var file in files)
        {
            // If a.bas and b.bas both carry the component name Util, b.bas is skipped with a
            // reason that names a.bas.
            if (claimed.TryGetValue(file.ComponentName, out var first))
            {
                items.Add(Skip(file, $"同じモジュール名のファイルが他にもあります（{first.FileName}）"));
                continue;
            }

            claimed[file.ComponentName] = file;
            // current stays null when no component has this name, and Decide then plans an
            // addition.
            byName.TryGetValue(file.ComponentName, out var current);
            items.Add(Decide(file, current, options));
        }

        return new ImportPlan(items);
    }

    private static ImportPlanItem Decide(SourceFile file, IVbeComponent? current, ImportOptions options)
    {
        // 同名のドキュメントモジュール（シート / ブック）がある場合は常にコードだけを更新する。
        // ドキュメントモジュールを削除して入れ直すと、シートが二重になったりブックが壊れたりする。
        if (current is not null && current.ComponentType == VbeComponentType.Document)
        {
            // Only a .cls can update the code of a sheet or workbook module; a .bas or .frm with
            // the same name is refused.
            if (file.Kind != VbeComponentType.ClassModule)
            {
                return Skip(file, "同名のシートまたはブックがあるため取り込めません");
            }
            if (!options.IncludeDocumentModules)
            {
                return Skip(file, "ドキュメントモジュールの取り込みが無効です");
            }
            return new ImportPlanItem(file, ImportAction.UpdateDocument);
        }

        // ドキュメントモジュールとして書き出された .cls は、対応するシートまたはブックが無ければ取り込まない。
        if (file.LooksLikeDocumentModule)
        {
            // This check runs before the .frx check and the addition, so a document-like .cls is
            // never added as a new class. The reason depends on the option: with document modules
            // enabled it reports that no sheet or workbook matches, otherwise that the feature is
            // off.
            return Skip(file, options.IncludeDocumentModules
                ? "対応するシートまたはブックがありません"
                : "ドキュメントモジュールの取り込みが無効です");
        }

        // .frm は .frx（バイナリ部）が無いと保存・再読込で壊れる。
        if (file.MissingCompanionFile)
        {
            return Skip(file, ".frx ファイルが見つかりません");
        }

        // Only files that passed the document and .frx checks above reach this addition.
        if (current is null)
        {
            return new ImportPlanItem(file, ImportAction.Add);
        }

        // Any other existing kind, such as None, cannot be replaced and is skipped.
        if (current.ComponentType is not (VbeComponentType.StandardModule or VbeComponentType.ClassModule or VbeComponentType.UserForm))
        {
            return Skip(file, "置き換えできない種類のモジュールです");
        }

        // A change of kind is still allowed but noted: an existing class module Util replaced by
        // Util.bas gives a note from クラスモジュール to 標準モジュール.
        var note = current.ComponentType == file.Kind
            ? null
            : $"種類が変わります（{DisplayName(current.ComponentType)} → {DisplayName(file.Kind)}）";
        return new ImportPlanItem(file, ImportAction.Replace, note);
    }

    /// <summary>画面・ログに出す日本語名。</summary>
    public static string DisplayName(VbeComponentType kind) => kind switch
    {
        VbeComponentType.StandardModule => "標準モジュール",
        VbeComponentType.ClassModule => "クラスモジュール",
        VbeComponentType.UserForm => "UserForm",
        VbeComponentType.Document => "ドキュメントモジュール",
        _ => "不明",
    };

    private static ImportPlanItem Skip(SourceFile file, string reason) => new(file, ImportAction.Skip, reason);
}
