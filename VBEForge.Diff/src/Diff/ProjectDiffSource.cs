/*
 * Reads an open VBE project's components as SourceModules with name, type and code, and gives the
 * project a heading name.
 */
using System.Collections.Generic;
using VBEForge.Core.Vbe;

namespace VBEForge.Diff.Diff
{
    /// <summary>
    /// VBE 上で開いているプロジェクトのモジュールを読みます。
    /// プロジェクトが保護されていて中身を取得できないなら、VbeAccessException が送出されます。
    /// </summary>
    public sealed class ProjectDiffSource : IDiffSource
    {
        private readonly IVbeProject _project;

        public ProjectDiffSource(IVbeProject project)
        {
            _project = project ?? throw new System.ArgumentNullException("project");
        }

        public string DisplayName { get { return DisplayNameOf(_project); } }

        public IReadOnlyList<SourceModule> LoadModules()
        {
            // The lock is checked when modules are loaded, not in the constructor.
            if (_project.IsLocked) throw VbeAccessException.ProjectLocked(_project.Name);
            var modules = new List<SourceModule>();
            foreach (IVbeComponent component in _project.GetComponents())
            {
                // No origin is passed, so duplicate names here get the reason text without a file
                // name.
                modules.Add(new SourceModule(component.Name, component.ComponentType, component.GetSourceCode()));
            }
            return modules;
        }

        public static string DisplayNameOf(IVbeProject project)
        {
            // An unsaved project, with empty FileName, shows its project name; a saved one shows
            // only its file name without the folder.
            return string.IsNullOrEmpty(project.FileName) ? project.Name : System.IO.Path.GetFileName(project.FileName);
        }
    }
}
