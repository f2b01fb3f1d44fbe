/*
 * Loads a plan or a series and its related objects from their files on a thread-pool task. It then
 * raises OpenableDataInitializationFinished on that worker thread with the built object. The
 * patient's store records are fetched once and then matched by kind and UID. While a load runs,
 * the data framework's populator action, when there is one, reports the task as in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BL;
using DataModelAbstraction;
using DM;
using Usuals;

namespace NewBL
{
  /// <summary>
  /// Loads, in the background, what the viewer opens: a plan with its doses, structure set and
  /// image series, or a series with its images.
  /// </summary>
  public class PartialDataModelPopulatorSupport
  {
    /// <summary>
    /// May be null; SetTaskInProgress then does nothing.
    /// </summary>
    private readonly DataFramework mDataFramework;

    public PartialDataModelPopulatorSupport(DataFramework _data_framework, bool _database, INewBL_ObjectQueries _object_queries, IDataModelAbstraction _data_model_abstraction)
    {
      mDataFramework = _data_framework;
    }

    /// <summary>
    /// Raised, with this populator as sender, when the plan or series is loaded.
    /// </summary>
    public event EventHandler<EventTools.AddedEventArgs<IDataCommon>> OpenableDataInitializationFinished;

    public Task StartPopulatePlanRelatedObjectsAsync(long _plan_id, INewBL_Plan _plan_bl)
    {
      return Populate(() =>
      {
        ObjectRecord record = _plan_bl.GetObject(_plan_id);
        IList<ObjectRecord> objects = _plan_bl.GetPatientObjects(record.PatientDbID);
        var plan = new Plan(DicomDataSet.Read(record.Path));

        plan.Doses = objects.Where(o => o.Kind == "Dose" && o.ParentUID == plan.SOPInstanceUID)
          .Select(o => new Dose(DicomDataSet.Read(o.Path))).ToList();

        // The structure set the plan references is preferred. Failing that, the first one sharing
        // the plan's frame of reference is taken; with neither, the plan has no structure set.
        ObjectRecord structure_set = objects.FirstOrDefault(o => o.Kind == "StructureSet" && o.UID == plan.ReferencedStructureSetUID)
          ?? objects.FirstOrDefault(o => o.Kind == "StructureSet" && o.FrameOfReferenceUID == plan.FrameOfReference.UID);
        plan.StructureSet = structure_set == null ? null : new StructureSet(DicomDataSet.Read(structure_set.Path));

        // Likewise, the series named by the structure set is preferred, then the first series on
        // the plan's frame of reference.
        ObjectRecord series = objects.FirstOrDefault(o => o.Kind == "Series" && o.UID == plan.StructureSet?.ReferencedSeriesUID)
          ?? objects.FirstOrDefault(o => o.Kind == "Series" && o.FrameOfReferenceUID == plan.FrameOfReference.UID);
        plan.Series = series == null ? null : LoadSeries(series, objects);

        return plan;
      });
    }

    public Task StartPopulateSeriesObjectsAsync(long _patient_id, long _series_id, INewBL_Series _series_bl)
    {
      return Populate(() => LoadSeries(_series_bl.GetObject(_series_id), _series_bl.GetPatientObjects(_patient_id)));
    }

    private static Series LoadSeries(ObjectRecord _series, IList<ObjectRecord> _objects)
    {
      List<DicomDataSet> images = _objects.Where(o => o.Kind == "Image" && o.ParentUID == _series.UID)
        .Select(o => DicomDataSet.Read(o.Path)).ToList();
      // The series is built from the first image's data set. With no images this index throws, and
      // Populate logs the exception without raising the event.
      var series = new Series(images[0]);
      series.SetImages(images.Select(image => new Image(image)));

      return series;
    }

    private Task Populate(Func<IDataCommon> _load)
    {
      return Task.Run(() =>
      {
        SetTaskInProgress(true);
        try
        {
          // Any exception from the load is logged and swallowed, so the returned task still
          // completes successfully and no event is raised. The finally block clears the progress
          // flag in both cases.
          IDataCommon loaded = _load();
          OpenableDataInitializationFinished?.Invoke(this, new EventTools.AddedEventArgs<IDataCommon>(loaded));
        }
        catch (Exception ex)
        {
          Log.LogManager.GetLogger().Error(ex);
        }
        finally
        {
          SetTaskInProgress(false);
        }
      });
    }

    private void SetTaskInProgress(bool _in_progress)
    {
      if (mDataFramework?.AdditionalDataPopulatorAction != null)
      {
        mDataFramework.AdditionalDataPopulatorAction.TaskInProgress = _in_progress;
      }
    }
  }
}
