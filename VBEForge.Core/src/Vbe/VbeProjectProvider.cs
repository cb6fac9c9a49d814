/*
 * Reads the projects of a host VBE COM object through late-bound dynamic calls and wraps each one
 * in a disposable VbeProject. GetActiveProject reads ActiveVBProject, and GetAllProjects walks the
 * one-based VBProjects collection. Access failures are turned into VbeAccessException, so callers
 * see one exception type.
 */
using System;
using System.Collections.Generic;
using VBEForge.Core.Common;

namespace VBEForge.Core.Vbe;

/// <summary>
/// VBE COM オブジェクトから VBProject を解決するプロバイダ。
/// アクセス権限エラーを独自例外へ変換する。
///
/// 引数 vbe は VBE ホスト（Office VBA 側）から渡された COM オブジェクト。
/// このクラスの COM 経路の遅結合呼出し（ActiveVBProject / VBProjects）は Core バイナリに
/// 静的に型付けされた Microsoft.Vbe.Interop への参照を持たないため dynamic で行う。
/// </summary>
public sealed class VbeProjectProvider : IVbeProjectProvider
{
    private readonly object _vbe;

    public VbeProjectProvider(object vbe)
    {
        _vbe = vbe ?? throw new ArgumentNullException(nameof(vbe));
    }

    public IVbeProject GetActiveProject()
    {
        dynamic? activeProject = null;
        try
        {
            // Both a COMException and a MissingMemberException from this call are reported as
            // denied trust access, not as separate failures.
            activeProject = ((dynamic)_vbe).ActiveVBProject;
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
            throw VbeAccessException.TrustAccessDenied(ex);
        }
        catch (System.MissingMemberException ex)
        {
            throw VbeAccessException.TrustAccessDenied(ex);
        }

        // A host with no active project returns null here, which is reported as NoActiveProject.
        if (activeProject == null)
        {
            throw VbeAccessException.NoActiveProject();
        }
        return new VbeProject(activeProject);
    }

    public IReadOnlyList<IVbeProject> GetAllProjects()
    {
        var projects = new List<IVbeProject>();
        dynamic? collection = null;
        try
        {
            collection = ((dynamic)_vbe).VBProjects;
            int count = (int)collection.Count;
            // COM collections are one-based, so a Count of 3 reads Item(1), Item(2) and Item(3).
            for (int i = 1; i <= count; i++)
            {
                dynamic vbProject = collection.Item(i);
                projects.Add(new VbeProject(vbProject));
            }
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
            // 途中生成分の後始末
            foreach (IVbeProject p in projects)
            {
                // Wrappers built before the failure are disposed so a partial list does not keep
                // COM references; only a COMException triggers this cleanup.
                p.Dispose();
            }

            throw VbeAccessException.TrustAccessDenied(ex);
        }
        finally
        {
            // コレクション RCW を個別に解放する
            ComSafe.Release(collection);
        }

        // An empty collection is reported as NoActiveProject, the same way as GetActiveProject's
        // null case.
        if (projects.Count == 0)
        {
            throw VbeAccessException.NoActiveProject();
        }
        return projects;
    }
}
