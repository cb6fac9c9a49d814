/*
 * Describes a project's name, file and lock state, and lets callers list its components and import
 * or replace them from files. Both projects and the components they return are IDisposable, so
 * callers dispose what they obtain.
 */
using System;
using System.Collections.Generic;

namespace VBEForge.Core.Vbe
{
    /// <summary>
    /// VBE プロジェクト（VBAProject）を抽象化したインターフェース。
    /// </summary>
    public interface IVbeProject : IDisposable
    {
        string Name { get; }
        string FileName { get; }
        bool IsLocked { get; }

        /// <summary>
        /// プロジェクト内のコンポーネントを走査して列挙する。
        /// </summary>
        IReadOnlyList<IVbeComponent> GetComponents();

        /// <summary>
        /// ファイルから新規コンポーネントを追加する。
        /// </summary>
        IVbeComponent ImportComponent(string filePath);

        /// <summary>
        /// 既存コンポーネントを削除してから、ファイルから新規コンポーネントを追加する。
        /// </summary>
        IVbeComponent ReplaceComponent(IVbeComponent existing, string filePath);
    }
}
