/*
 * Shows the console app update page, which binds directly to the shared SolvaVexModel and has no
 * logic of its own.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using SolvaVex.ViewModel;

namespace SolvaVex
{
    public partial class UpdateConsoleApp : UserControl
    {
        SolvaVexModel m_solvavex_model = null;

        public UpdateConsoleApp(SolvaVexModel solvavex_model)
        {
            m_solvavex_model = solvavex_model;
            this.DataContext     = m_solvavex_model;

            InitializeComponent();
        }
    }
}
