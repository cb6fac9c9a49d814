using System.Collections.Generic;

namespace VBEForge.Core.Vbe
{
    /// <summary>
    /// VBE から VBAProject を取得するポート。
    /// </summary>
    public interface IVbeProjectProvider
    {
        /// <summary>
        /// アクティブなプロジェクトを返す。
        /// </summary>
        IVbeProject GetActiveProject();

        /// <summary>
        /// VBE が保持する全プロジェクト。
        /// </summary>
        IReadOnlyList<IVbeProject> GetAllProjects();
    }
}
