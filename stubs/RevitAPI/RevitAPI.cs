// Stand-in for Revit's RevitAPI assembly. Revit is a host program that cannot be had here, so
// this holds only the members that PegBoard and the stand-in host call, with plain behaviour.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    public enum RegenerationOption
    {
        Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An open model, known by its path.
    /// </summary>
    public class Document
    {
        public Document(string pathName)
        {
            PathName = pathName;
        }

        public string PathName { get; }
    }

    public class ElementSet
    {
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        Committed,
        RolledBack
    }

    /// <summary>
    /// Keeps its status through Start, Commit and RollBack. The host has no undo list to show, so
    /// it writes each commit and rollback to standard output.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            this.name = name;
        }

        public TransactionStatus GetStatus()
        {
            return status;
        }

        public TransactionStatus Start()
        {
            RequireStatus(TransactionStatus.Uninitialized, "started");
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            RequireStatus(TransactionStatus.Started, "committed");
            Console.WriteLine($"[Revit] Transaction '{name}' committed");
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            RequireStatus(TransactionStatus.Started, "rolled back");
            Console.WriteLine($"[Revit] Transaction '{name}' rolled back");
            return status = TransactionStatus.RolledBack;
        }

        private void RequireStatus(TransactionStatus expected, string action)
        {
            if (status != expected)
            {
                throw new InvalidOperationException($"Transaction '{name}' cannot be {action} while {status}.");
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Autodesk.Revit.DB.Document document)
        {
            Document = document;
        }

        public Autodesk.Revit.DB.Document Document { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// The application as seen during startup; raises DocumentOpened when the host opens a
    /// document.
    /// </summary>
    public class ControlledApplication
    {
        public event EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs> DocumentOpened;

        internal void RaiseDocumentOpened(Autodesk.Revit.DB.Document document)
        {
            DocumentOpened?.Invoke(this, new Autodesk.Revit.DB.Events.DocumentOpenedEventArgs(document));
        }
    }

    public class Application
    {
        public string VersionNumber => "2026";
    }
}
