/*
 * Wraps a VBA project COM object reached through late binding and exposes its name, file, lock
 * state and a lazily built list of component wrappers. Listing, importing and replacing all go
 * through the project's VBComponents collection, which is released after each use, while the
 * wrapper list is kept as shared state. A replace renames the old module aside, imports the new
 * file and then removes the old module, so a failed import can restore the original. Dispose
 * releases the cached components and the project, after which the methods that need the project
 * throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VBEForge.Core.Common;

namespace VBEForge.Core.Vbe
{
    internal sealed class VbeProject : IVbeProject
    {
        /// <summary>
        /// Compared with Protection; any other value read from the project counts as unlocked.
        /// </summary>
        private const int ProtectionLocked = 1;

        private object? _project;
        private readonly List<IVbeComponent> _components = new List<IVbeComponent>();

        internal VbeProject(dynamic project)
        {
            _project = project;
            // Each property is read once here through Read, so a COM failure gives a default
            // instead of failing construction, and later changes in the VBE are not seen.
            Name = Read(() => (string)project.Name, "(unknown)");
            FileName = Read(() => (string)project.FileName, string.Empty);
            IsLocked = Read(() => (int)project.Protection == ProtectionLocked, false);
        }

        public string Name { get; }

        public string FileName { get; }

        public bool IsLocked { get; }

        public IReadOnlyList<IVbeComponent> GetComponents()
        {
            // An empty list counts as not yet loaded, so a project with no components queries COM
            // again on every call.
            if (_components.Count > 0)
            {
                return _components;
            }

            dynamic project = _project ?? throw new ObjectDisposedException(nameof(VbeProject));

            if (IsLocked)
            {
                throw VbeAccessException.ProjectLocked(Name);
            }

            dynamic? components = null;
            try
            {
                components = project.VBComponents;
                int count = (int)components.Count;
                // VBComponents is 1-based, so the loop runs from 1 to Count inclusive.
                for (int index = 1; index <= count; index++)
                {
                    dynamic component = components.Item(index);
                    _components.Add(new VbeComponent(component));
                }
            }
            catch (COMException ex)
            {
                // A partly filled list is not kept, so the next call reads every component again.
                foreach (IVbeComponent component in _components)
                {
                    component.Dispose();
                }

                _components.Clear();
                // Any COMException met while listing is reported as denied trust access.
                throw VbeAccessException.TrustAccessDenied(ex);
            }
            finally
            {
                ComSafe.Release(components);
            }

            return _components;
        }

        public IVbeComponent ImportComponent(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("取り込むファイルが指定されていません。", nameof(filePath));
            }

            dynamic project = _project ?? throw new ObjectDisposedException(nameof(VbeProject));

            // Fills the cache first so the imported wrapper joins a full list; otherwise it would
            // become the only entry and the cache would look loaded with one component.
            GetComponents();

            dynamic? components = null;
            try
            {
                components = project.VBComponents;
                dynamic imported = components.Import(filePath);

                VbeComponent wrapped = new VbeComponent(imported);
                _components.Add(wrapped);
                return wrapped;
            }
            finally
            {
                ComSafe.Release(components);
            }
        }

        public IVbeComponent ReplaceComponent(IVbeComponent existing, string filePath)
        {
            // Only wrappers held in this project's cache are accepted.
            if (!(existing is VbeComponent target) || !_components.Contains(target))
            {
                throw new ArgumentException("このプロジェクトのコンポーネントではありません。", nameof(existing));
            }

            if (target.ComponentType == VbeComponentType.Document)
            {
                throw new InvalidOperationException("ドキュメント モジュールは置き換えできません。");
            }

            dynamic project = _project ?? throw new ObjectDisposedException(nameof(VbeProject));

            string originalName = target.Name;
            string temporaryName = TemporaryName();

            // 先に退避名へ変えてから取り込む。同名が残ったまま取り込むと、
            // VBE が自動で別名を付けて「置き換えたつもり」が保存されないため。
            target.Rename(temporaryName);

            IVbeComponent replacement;
            try
            {
                replacement = ImportComponent(filePath);
            }
            catch
            {
                // 取り込みに失敗したら、元のモジュールが見えない状態にしない。
                try
                {
                    target.Rename(originalName);
                }
                catch (COMException)
                {
                    // 復元できなくても、例外は元の取り込み失敗として返す。
                }

                throw;
            }

            dynamic? components = null;
            try
            {
                components = project.VBComponents;
                // Runs only after the import succeeded; if removal fails, the old module stays
                // under the temporary name and remains in the cache.
                components.Remove(target.ComObject);
            }
            catch (COMException ex)
            {
                throw new VbeForgeException(
                    $"「{originalName}」は取り込めましたが、古いモジュールを削除できませんでした。" +
                    $"「{temporaryName}」として残っているので、手動で削除してください。", ex);
            }
            finally
            {
                ComSafe.Release(components);
            }

            // The cache is changed only after COM removal succeeded, so it keeps matching the
            // project.
            _components.Remove(target);
            target.Dispose();
            return replacement;
        }

        private static string TemporaryName()
        {
            // Gives the fixed prefix plus the first 8 hex digits of a new GUID, 25 characters in
            // all, so a clash with an existing name is unlikely.
            return "zzVBEForgeRemoved" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public void Dispose()
        {
            foreach (IVbeComponent component in _components)
            {
                component.Dispose();
            }

            _components.Clear();
            ComSafe.Release(_project);
            // A null project makes the later calls to GetComponents, ImportComponent and
            // ReplaceComponent throw ObjectDisposedException.
            _project = null;
        }

        /// <summary>
        /// Catches every exception, not only COMException, so any failed read or cast yields the
        /// fallback.
        /// </summary>
        private static T Read<T>(Func<T> read, T fallback)
        {
            try
            {
                return read();
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
