using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MWControls;
using WirelessNetworks;
using WirelessWizard;

namespace Tests
{
    // Creates the console's main form (WirelessWizard.WWizard) behind its licence check, as ../shared/conventions.md
    // says: the form is created under Xvfb (the tests run under xvfb-run), the check refuses (no vendor key exists
    // and none is made), the dialog it opens is closed from Application.Idle, so the constructor stops right after
    // the check; then the constructor's remaining steps are run through the form's own members by reflection. The
    // licence flag (bValidLicense) stays false.
    //
    // Use:
    //   using (var c = ConsoleForm.Create())                 // c.Dialogs: what the licence check said
    //   {
    //       var tree = c.Get<MWTreeView>("treeViewWizard");   // any field of the form
    //       c.Set("bAutoUpdateInFuture", true);
    //       var answers = ConsoleForm.CloseDialogsWhile(() => c.Call("WWNewNetwork", null, EventArgs.Empty));
    //   }
    // ConsoleForm.Create(startListener: true) also starts the access listener (TCP 13763 on every address) as the
    // constructor does; Dispose stops it (the form's Dispose connects to 127.0.0.1:13763 and joins the thread).
    // The log file the constructor opens (WiFiAccessManager.log, in the current folder) is made in WorkDir, a new
    // temporary folder. Handlers that open dialogs (MessageBox or the console's forms) run inside
    // CloseDialogsWhile, whose onDialog callback may fill a dialog and set its DialogResult before it is closed.
    public sealed class ConsoleForm : IDisposable
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly WWizard Form;
        // "caption: text" of each dialog the licence check opened (the text where Mono's message box has it)
        public readonly List<string> Dialogs;
        public readonly string WorkDir;

        ConsoleForm(WWizard form, List<string> dialogs, string workDir)
        {
            Form = form;
            Dialogs = dialogs;
            WorkDir = workDir;
        }

        public static ConsoleForm Create(bool startListener = false)
        {
            WWizard form = null;
            List<string> dialogs = CloseDialogsWhile(() => form = new WWizard());
            var c = new ConsoleForm(form, dialogs, Directory.CreateDirectory(
                Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"))).FullName);
            c.RunConstructorRest(startListener);
            return c;
        }

        // the steps of WWizard() after the licence check, in its order
        void RunConstructorRest(bool startListener)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(WorkDir);
            try { Call("InitLog"); }
            finally { Directory.SetCurrentDirectory(cwd); }

            Set("OffHour", -1);
            Set("OffMinute", -1);
            Set("OnHour", -1);
            Set("OnMinute", -1);

            Set("passPhraseSwitchPending", false);
            Set("passPhraseSwitchTime", DateTime.MinValue);
            Set("passPhraseSwitchTimeFuture", DateTime.MinValue);

            Get<MWTreeView>("treeViewWizard").OnSelectedNodesChange += new MWTreeView.SelectionChangedHandler(Form.SelectedNodesChanged);
            Call("DisableAllOptions");

            if (startListener)
            {
                var listener = new AccessListener(Form);
                var thread = new Thread(new ThreadStart(listener.DoWork));
                Set("listener", listener);
                Set("accessReqWorkThread", thread);
                thread.Start();
                while (!thread.IsAlive) ;
            }

            Set("ppGenerator", new PassPhraseGenerator(Const<int>("PSKKEYLENGTH"), Const<int>("SSIDLENGTH")));
            Set("dsAssoc", new DataSetAssociationInformation());
        }

        public T Get<T>(string field)
        {
            return (T)typeof(WWizard).GetField(field, Members).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(WWizard).GetField(field, Members).SetValue(Form, value);
        }

        public T Const<T>(string name)
        {
            return (T)typeof(WWizard).GetField(name, Members).GetRawConstantValue();
        }

        // calls a method of the form; among overloads, the one whose parameters take the arguments' types
        public object Call(string method, params object[] args)
        {
            args = args ?? new object[0];
            foreach (MethodInfo m in typeof(WWizard).GetMethods(Members))
            {
                if (m.Name != method) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                bool fits = true;
                for (int i = 0; i < ps.Length && fits; i++)
                    fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                if (!fits) continue;
                try { return m.Invoke(Form, args); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
            throw new MissingMethodException(typeof(WWizard).Name, method);
        }

        // Runs action; every form shown meanwhile (modal dialogs, message boxes) is handed to onDialog, if given,
        // and closed from Application.Idle. Returns "caption: text" of each, in order.
        public static List<string> CloseDialogsWhile(Action action, Action<Form> onDialog = null)
        {
            var seen = new List<string>();
            var handled = new HashSet<Form>();
            EventHandler idle = (s, e) =>
            {
                var open = new List<Form>();
                foreach (Form f in Application.OpenForms)
                    if (f.Visible && !handled.Contains(f))
                        open.Add(f);
                foreach (Form f in open)
                {
                    handled.Add(f);
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    seen.Add(f.Text + ": " + (text != null ? text.GetValue(f) : ""));
                    if (onDialog != null)
                        onDialog(f);
                    f.Close();
                }
            };
            Application.Idle += idle;
            try { action(); }
            finally { Application.Idle -= idle; }
            return seen;
        }

        public void Dispose()
        {
            Log log = Get<Log>("m_log");
            if (log != null)
                log.Close_Log_File();
            Form.Dispose();
            try { Directory.Delete(WorkDir, true); } catch (IOException) { }
        }
    }
}
