/*
 * Sets up the document preview panes of the main window. Each of eight PreviewListBox controls
 * gets the shared predicate delegates and the add and remove handlers for its document list, its
 * queue and both trash lists, plus drop, move, delete and double-click subscriptions. The method
 * then creates one observable collection per document list and per queue. It registers each queue
 * in _lstAllQueues and each box in _lstAllPreviewListBoxes in the same order, so a box's QueueId
 * is also its index in both registries. A ninth box, pvLBAA, only receives a document collection
 * and a viewer. Last, the document viewers get rotate, printer-name and printing callbacks, and
 * the queue-check loop is started on a managed thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Printing;
using Microsoft.Win32;

using BelveDex;
using DraleRia;
using WebDAL;

namespace FensaRex
{
    public partial class MainCodeBehind
    {
        /// <summary>
        /// Meant to run once. The events are attached with +=, so a second call would subscribe
        /// every handler again, while the collections and both registry lists would be swapped for
        /// new empty ones.
        /// </summary>
        public void DokumentQueues_Init()
        {
            // One brush instance is shared by all eight queue lists. It is a light grey with 239
            // of 255 on each channel, and only the queue lists get it, not the document lists.
            SolidColorBrush br = new SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 239, 239));

            // Every box gets the same three predicates from this class, so the rules for gueltig,
            // ungueltig and rotatable are decided in one place for all panes.
            _m.pvLBLB.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBLB.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBLB.dlgGetCanRotate = GetCanRotate;

            // Removal uses DokumentQueues_RemoveOneItem for both the document list and the queue;
            // only the add direction is split between two handlers.
            _m.pvLBLB.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBLB.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBLB.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            // A list's AddOneItem puts the entries that leave it into the target list: the queue's
            // (AddOneItemCleanDBReferences) moves queue entries, the document list's
            // (DokumentQueues_AddOneItem) gives them back to the queue or offers a copy. The two
            // add paths differ by design; do not merge them.
            _m.pvLBLB.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBLB.DokumenteQueue.SetBackground(br);
            // Document list and queue are both TListBox instances, and these two flags tell them
            // apart. The trash lists get IsTrash further down in the same way.
            _m.pvLBLB.Dokumente.IsBeleg = true;
            _m.pvLBLB.DokumenteQueue.IsQueue = true;
            // Drops and moves from each box go to one shared pair of handlers, so a change to
            // either affects every pane that subscribes.
            _m.pvLBLB.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBLB.MoveDocument += new PreviewListBox.MoveDocumentHandler(pvLB_MoveDocument);

            _m.pvLBKB.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBKB.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBKB.dlgGetCanRotate = GetCanRotate;
            _m.pvLBKB.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKB.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBKB.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKB.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBKB.DokumenteQueue.SetBackground(br);
            _m.pvLBKB.Dokumente.IsBeleg = true;
            _m.pvLBKB.DokumenteQueue.IsQueue = true;
            _m.pvLBKB.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBKB.MoveDocument += new PreviewListBox.MoveDocumentHandler(pvLB_MoveDocument);

            _m.pvLBEB.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBEB.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBEB.dlgGetCanRotate = GetCanRotate;
            _m.pvLBEB.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEB.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBEB.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEB.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBEB.DokumenteQueue.SetBackground(br);
            _m.pvLBEB.Dokumente.IsBeleg = true;
            _m.pvLBEB.DokumenteQueue.IsQueue = true;
            _m.pvLBEB.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBEB.MoveDocument += new PreviewListBox.MoveDocumentHandler(pvLB_MoveDocument);

            _m.pvLBKorrB.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBKorrB.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBKorrB.dlgGetCanRotate = GetCanRotate;
            _m.pvLBKorrB.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKorrB.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBKorrB.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKorrB.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBKorrB.DokumenteQueue.SetBackground(br);
            _m.pvLBKorrB.Dokumente.IsBeleg = true;
            _m.pvLBKorrB.DokumenteQueue.IsQueue = true;
            _m.pvLBKorrB.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBKorrB.MoveDocument += new PreviewListBox.MoveDocumentHandler(pvLB_MoveDocument);

            _m.pvLBEE.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBEE.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBEE.dlgGetCanRotate = GetCanRotate;
            _m.pvLBEE.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEE.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBEE.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEE.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBEE.DokumenteQueue.SetBackground(br);
            _m.pvLBEE.Dokumente.IsBeleg = true;
            _m.pvLBEE.DokumenteQueue.IsQueue = true;
            _m.pvLBEE.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBEE.MoveDocument += new PreviewListBox.MoveDocumentHandler(pvLB_MoveDocument);

            // pvLBI, pvLBJA and pvLBBenutzer differ from the first five boxes. They set
            // MoveQueueDisabled and never subscribe MoveDocument, so pvLB_MoveDocument is wired
            // only on pvLBLB, pvLBKB, pvLBEB, pvLBKorrB and pvLBEE.
            _m.pvLBI.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBI.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBI.dlgGetCanRotate = GetCanRotate;
            _m.pvLBI.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBI.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBI.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBI.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBI.DokumenteQueue.SetBackground(br);
            _m.pvLBI.Dokumente.IsBeleg = true;
            _m.pvLBI.DokumenteQueue.IsQueue = true;
            _m.pvLBI.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBI.MoveQueueDisabled = true;

            _m.pvLBJA.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBJA.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBJA.dlgGetCanRotate = GetCanRotate;
            _m.pvLBJA.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBJA.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBJA.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBJA.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBJA.DokumenteQueue.SetBackground(br);
            _m.pvLBJA.Dokumente.IsBeleg = true;
            _m.pvLBJA.DokumenteQueue.IsQueue = true;
            _m.pvLBJA.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBJA.MoveQueueDisabled = true;

            _m.pvLBBenutzer.dlgGetGueltig = GetCanMakeGueltig;
            _m.pvLBBenutzer.dlgGetUngueltig = GetCanMakeUngueltig;
            _m.pvLBBenutzer.dlgGetCanRotate = GetCanRotate;
            _m.pvLBBenutzer.Dokumente.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBBenutzer.Dokumente.AddOneItem = new TListBox.RemoveOneItem(DokumentQueues_AddOneItem);
            _m.pvLBBenutzer.DokumenteQueue.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBBenutzer.DokumenteQueue.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferences);
            _m.pvLBBenutzer.DokumenteQueue.SetBackground(br);
            _m.pvLBBenutzer.Dokumente.IsBeleg = true;
            _m.pvLBBenutzer.DokumenteQueue.IsQueue = true;
            _m.pvLBBenutzer.FilesDropped += new PreviewListBox.FilesDroppedEventHandler(pvLB_FilesDropped);
            _m.pvLBBenutzer.MoveQueueDisabled = true;

            // Entries leaving either trash bin of a list go through AddOneItemCleanDBReferencesAndDrop,
            // while removal uses the same handler as the document lists and queues.
            _m.pvLBLB.DokumenteTrash.IsTrash = true;
            // Both trash lists of a box remove through the same handler as its document list and
            // queue. Each trash list gets its own double-click handler, one for document trash and
            // one for queue trash.
            _m.pvLBLB.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBLB.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBLB.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBLB.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBLB.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            // pvLBLB subscribes PreviewMouseDoubleClick, the tunnelling event that fires before
            // the list's own double-click handling. The other seven boxes subscribe the bubbling
            // MouseDoubleClick, which a control that marks the event handled would stop.
            _m.pvLBLB.DokumenteTrash.PreviewMouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBLB.DokumenteQueueTrash.PreviewMouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            _m.pvLBKB.DokumenteTrash.IsTrash = true;
            _m.pvLBKB.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBKB.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKB.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBKB.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKB.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBKB.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBKB.DokumenteQueueTrash.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            _m.pvLBEB.DokumenteTrash.IsTrash = true;
            _m.pvLBEB.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBEB.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEB.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBEB.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEB.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBEB.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBEB.DokumenteQueueTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            _m.pvLBKorrB.DokumenteTrash.IsTrash = true;
            _m.pvLBKorrB.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBKorrB.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKorrB.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBKorrB.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBKorrB.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBKorrB.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBKorrB.DokumenteQueueTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            _m.pvLBEE.DokumenteTrash.IsTrash = true;
            _m.pvLBEE.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBEE.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEE.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBEE.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBEE.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBEE.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBEE.DokumenteQueueTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            // The trash setup covers the same eight boxes as the queue setup above; pvLBAA has no
            // trash wiring here.
            _m.pvLBI.DokumenteTrash.IsTrash = true;
            _m.pvLBI.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBI.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBI.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBI.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBI.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBI.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBI.DokumenteQueueTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            _m.pvLBJA.DokumenteTrash.IsTrash = true;
            _m.pvLBJA.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBJA.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBJA.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBJA.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBJA.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBJA.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBJA.DokumenteQueueTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            // Only the user pane changes its document-list caption here; the other panes keep
            // whatever txtBelegLabel already shows.
            _m.pvLBBenutzer.txtBelegLabel.Text = "Benutzer";
            _m.pvLBBenutzer.DokumenteTrash.IsTrash = true;
            _m.pvLBBenutzer.DokumenteQueueTrash.IsTrash = true;
            _m.pvLBBenutzer.DokumenteTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBBenutzer.DokumenteTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBBenutzer.DokumenteQueueTrash.RemoveItem = new TListBox.RemoveOneItem(DokumentQueues_RemoveOneItem);
            _m.pvLBBenutzer.DokumenteQueueTrash.AddOneItem = new TListBox.RemoveOneItem(AddOneItemCleanDBReferencesAndDrop);
            _m.pvLBBenutzer.DokumenteTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteTrash_MouseDoubleClick);
            _m.pvLBBenutzer.DokumenteQueueTrash.MouseDoubleClick += new MouseButtonEventHandler(DokumenteQueueTrash_MouseDoubleClick);

            // Both registries start empty and are filled in lockstep below, one queue and one box
            // per pane, so the order of the blocks below defines each QueueId.
            _lstAllQueues = new List<TObservableCollection<ScanDataAttached>>();
            _lstAllPreviewListBoxes = new List<PreviewListBox>();

            // The document collection stays a local. After this method it is reachable only
            // through ItemsSource and the CollectionChanged handler attached to it, while each
            // queue collection is also kept in a field.
            var lstLBDokumente = new TObservableCollection<ScanDataAttached>();
            lstLBDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstLBDokumente_CollectionChanged);
            _m.pvLBLB.Dokumente.ItemsSource = lstLBDokumente;
            _lstQueueLB = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueLB);
            // IndexOf right after Add returns the last index, so the ids come out as pvLBLB 0,
            // pvLBKB 1, pvLBEB 2, pvLBEE 3, pvLBKorrB 4, pvLBI 5, pvLBJA 6, pvLBBenutzer 7. Here
            // pvLBEE is registered before pvLBKorrB, the reverse of the configuration order above.
            _m.pvLBLB.QueueId = _lstAllQueues.IndexOf(_lstQueueLB);
            // The box is added right after its queue, so _lstAllPreviewListBoxes[QueueId] and
            // _lstAllQueues[QueueId] refer to the same pane. A pane added to only one of the two
            // lists would shift every later id out of step.
            _lstAllPreviewListBoxes.Add(_m.pvLBLB);
            // The queue is bound after it is registered, so the field, the registry entry and the
            // control all hold the same collection instance.
            _m.pvLBLB.DokumenteQueue.ItemsSource = _lstQueueLB;

            var lstKBDokumente = new TObservableCollection<ScanDataAttached>();
            lstKBDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstKBDokumente_CollectionChanged);
            _m.pvLBKB.Dokumente.ItemsSource = lstKBDokumente;
            _lstQueueKB = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueKB);
            _m.pvLBKB.QueueId = _lstAllQueues.IndexOf(_lstQueueKB);
            _lstAllPreviewListBoxes.Add(_m.pvLBKB);
            _m.pvLBKB.DokumenteQueue.ItemsSource = _lstQueueKB;

            var lstEBDokumente = new TObservableCollection<ScanDataAttached>();
            lstEBDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstEBDokumente_CollectionChanged);
            _m.pvLBEB.Dokumente.ItemsSource = lstEBDokumente;
            _lstQueueEB = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueEB);
            _m.pvLBEB.QueueId = _lstAllQueues.IndexOf(_lstQueueEB);
            _lstAllPreviewListBoxes.Add(_m.pvLBEB);
            _m.pvLBEB.DokumenteQueue.ItemsSource = _lstQueueEB;

            var lstEEDokumente = new TObservableCollection<ScanDataAttached>();
            lstEEDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstEEDokumente_CollectionChanged);
            _m.pvLBEE.Dokumente.ItemsSource = lstEEDokumente;
            _lstQueueEE = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueEE);
            _m.pvLBEE.QueueId = _lstAllQueues.IndexOf(_lstQueueEE);
            _lstAllPreviewListBoxes.Add(_m.pvLBEE);
            _m.pvLBEE.DokumenteQueue.ItemsSource = _lstQueueEE;

            var lstKorrBDokumente = new TObservableCollection<ScanDataAttached>();
            lstKorrBDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstKorrBDokumente_CollectionChanged);
            _m.pvLBKorrB.Dokumente.ItemsSource = lstKorrBDokumente;
            _lstQueueKorrB = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueKorrB);
            _m.pvLBKorrB.QueueId = _lstAllQueues.IndexOf(_lstQueueKorrB);
            _lstAllPreviewListBoxes.Add(_m.pvLBKorrB);
            _m.pvLBKorrB.DokumenteQueue.ItemsSource = _lstQueueKorrB;

            var lstIDokumente = new TObservableCollection<ScanDataAttached>();
            lstIDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstIDokumente_CollectionChanged);
            _m.pvLBI.Dokumente.ItemsSource = lstIDokumente;
            // The inventory queue field is named _lstQueueInv, not after the box suffix I, unlike
            // most of the other queue fields.
            _lstQueueInv = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueInv);
            _m.pvLBI.QueueId = _lstAllQueues.IndexOf(_lstQueueInv);
            _lstAllPreviewListBoxes.Add(_m.pvLBI);
            _m.pvLBI.DokumenteQueue.ItemsSource = _lstQueueInv;

            var lstJADokumente = new TObservableCollection<ScanDataAttached>();
            lstJADokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstJADokumente_CollectionChanged);
            _m.pvLBJA.Dokumente.ItemsSource = lstJADokumente;
            _lstQueueJa = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueJa);
            _m.pvLBJA.QueueId = _lstAllQueues.IndexOf(_lstQueueJa);
            _lstAllPreviewListBoxes.Add(_m.pvLBJA);
            _m.pvLBJA.DokumenteQueue.ItemsSource = _lstQueueJa;

            var lstBenutzerDokumente = new TObservableCollection<ScanDataAttached>();
            lstBenutzerDokumente.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(lstBenutzerDokumente_CollectionChanged);
            _m.pvLBBenutzer.Dokumente.ItemsSource = lstBenutzerDokumente;
            _lstQueueBenutzer = new TObservableCollection<ScanDataAttached>();
            _lstAllQueues.Add(_lstQueueBenutzer);
            _m.pvLBBenutzer.QueueId = _lstAllQueues.IndexOf(_lstQueueBenutzer);
            _lstAllPreviewListBoxes.Add(_m.pvLBBenutzer);
            _m.pvLBBenutzer.DokumenteQueue.ItemsSource = _lstQueueBenutzer;

            // Delete events are wired through the registry, so they reach only the eight
            // registered boxes. pvLBAA is not in the list and gets no DeleteQueue or
            // DeleteDokument handler.
            foreach (var plb in _lstAllPreviewListBoxes)
            {
                plb.DeleteQueue += new System.EventHandler(pvlb_DeleteQueue);
                plb.DeleteDokument += new PreviewListBox.DeleteEventHandler(pvlb_DeleteDokument);
            }

            // pvLBAA gets only a document collection here: no queue, no trash setup, no
            // predicates, no QueueId and no CollectionChanged handler on this collection.
            var lstAADokumente = new TObservableCollection<ScanDataAttached>();
            _m.pvLBAA.Dokumente.ItemsSource = lstAADokumente;

            // Each box is paired with the viewer that shows its documents, including pvLBAA with
            // dvAbschlussAufheben and pvLBBenutzer with dvBenutzer.
            _m.pvLBLB.DocViewer = _m.dvLieferantenBeleg;
            _m.pvLBKB.DocViewer = _m.dvKundenBeleg;
            _m.pvLBEB.DocViewer = _m.dvEntsorgungsBeleg;
            _m.pvLBEE.DocViewer = _m.dvErsterfassungsBeleg;
            _m.pvLBKorrB.DocViewer = _m.dvKorrBBeleg;
            _m.pvLBI.DocViewer = _m.dvInventur;
            _m.pvLBJA.DocViewer = _m.dvAbschluss;
            _m.pvLBAA.DocViewer = _m.dvAbschlussAufheben;
            _m.pvLBBenutzer.DocViewer = _m.dvBenutzer;

            // OnRotateDone is subscribed on seven viewers with one shared handler;
            // dvAbschlussAufheben and dvBenutzer are not among them.
            _m.dvLieferantenBeleg.OnRotateDone += new EventHandler(dv_OnRotateDone);
            _m.dvKundenBeleg.OnRotateDone += new EventHandler(dv_OnRotateDone);
            _m.dvEntsorgungsBeleg.OnRotateDone += new EventHandler(dv_OnRotateDone);
            _m.dvErsterfassungsBeleg.OnRotateDone += new EventHandler(dv_OnRotateDone);
            _m.dvKorrBBeleg.OnRotateDone += new EventHandler(dv_OnRotateDone);
            _m.dvInventur.OnRotateDone += new EventHandler(dv_OnRotateDone);
            _m.dvAbschluss.OnRotateDone += new EventHandler(dv_OnRotateDone);

            // The printer-name callback goes to the fourteen viewers listed here and, further
            // down, to viewer and the upload configuration's viewer. dvBenutzer is not given it
            // anywhere in this method.
            _m.dvAbschluss.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvAbschlussAufheben.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvInventur.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.docViewerBestandsliste.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.docViewerDeckblatt.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.docViewerJournal.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.docViewerKundenkonto.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.docViewerLieferantenkonto.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.docViewerSuchtmittelkonto.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvEntsorgungsBeleg.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvErsterfassungsBeleg.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvKorrBBeleg.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvKundenBeleg.GetDefaultPrinterName = GetDefaultPrinterName;
            _m.dvLieferantenBeleg.GetDefaultPrinterName = GetDefaultPrinterName;

            // ShowWirdGedruckt goes to the same fourteen viewers as the printer-name callback
            // above, but not to viewer or the upload configuration's viewer.
            _m.dvAbschluss.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvAbschlussAufheben.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvInventur.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.docViewerBestandsliste.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.docViewerDeckblatt.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.docViewerJournal.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.docViewerKundenkonto.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.docViewerLieferantenkonto.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.docViewerSuchtmittelkonto.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvEntsorgungsBeleg.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvErsterfassungsBeleg.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvKorrBBeleg.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvKundenBeleg.ShowWirdGedruckt = ShowWirdGedruckt;
            _m.dvLieferantenBeleg.ShowWirdGedruckt = ShowWirdGedruckt;

            _m.viewer.GetDefaultPrinterName = GetDefaultPrinterName;

            // Reaches through confUpload.conf, so both must already exist when this method runs;
            // if either is null the assignment throws a NullReferenceException.
            _m.confUpload.conf.docViewer.GetDefaultPrinterName = GetDefaultPrinterName;

            // The queue-check loop starts last, after every queue field and both registries are
            // assigned, so it never runs while they are still unset. The thread is registered with
            // TThreadOperation.END_FORM and false.
            TThreadManager.Current.StartThread(DoCheckQueue_Loop, TThreadOperation.END_FORM, false);
        }
    }
}
