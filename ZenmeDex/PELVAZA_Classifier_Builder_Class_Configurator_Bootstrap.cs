/*
 * Launches a Windows Forms configurator dialog as the application's main window.
 */
using System.Windows.Forms;
using System;
using PELVAZA_Classifier_Class_Library_NS;
using Microsoft.Win32;

namespace ZenmeDex
{
    public class PELVAZA_Classifier_Builder_Class_Configurator_Bootstrap
    {
        [STAThread]
        static void Main()
        {
            // Run blocks until this dialog closes, and the dialog receives the working directory
            // as it was at startup.
            Application.Run(new PELVAZA_Classifier_Builder_Service_Configurator_Dialog(Environment.CurrentDirectory));
        }

    }
}
