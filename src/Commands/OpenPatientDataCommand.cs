/*
 * Opens a patient, plan or series from the gallery in the image viewer. Execute immediately shows
 * an uninitialized viewer in its initializing state, records the opened patient and plan on the
 * gallery, and starts background population of the plan or series data. When the populator reports
 * the openable object, a dispatched handler detaches itself and builds the real viewer view model
 * for the plan or series. It then replaces the work area with that view model and asks the
 * framework for additional structure set data.
 */
namespace Telvivel.Commands
{
	using BL;
	using DataModelAbstraction;
	using DM;
	using NewBL;
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Input;
	using Usuals;
	using VM;
	using VM.NewViewModel;
	using Telvivel;
	using Telvivel.Services_UI;

	public class OpenPatientDataCommand : ICommand
	{
		/// <summary>
		/// Only the handler from the latest population start is held; each start replaces it.
		/// </summary>
		private EventHandler<EventTools.AddedEventArgs<DM.IDataCommon>> mOpenableDataInitializationFinished;

		public OpenPatientDataCommand()
		{
			TheApp = Application.Current as App;
		}

		#region ICommand

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			// The gallery is read again on each run, and Open later reuses it.
			CurrentPatientProvider = TheApp?.GalleryViewModel;
			var win = TheApp?.MainWindow as MainWindow;
			var image_wa = TheApp?.CreateUninitializedImageViewerViewModel();
			image_wa?.SetInitializingState();
			if (win != null) win?.ShowWA(image_wa);

			// The type checks are independent, so a parameter of none of these types leaves only
			// the placeholder viewer.
			if (_parameter is PatientVM)
			{
				var patient = _parameter as PatientVM;
				ProcessPatient(patient);
			}

			if (_parameter is PlanVM)
			{
				var plan = _parameter as PlanVM;
				ProcessPlan(plan);
			}

			if (_parameter is SeriesVM)
			{
				var series = _parameter as SeriesVM;
				ProcessSeries(series);
			}
		}

		#endregion
		#region Private Methods
		
		private void ProcessPlan(PlanVM _plan)
		{
			var plan_id = _plan.DbID;
			var plan_bl = _plan.PlanBL;

			CurrentPatientProvider?.SetOpenedPatient(_plan.Patient);
			CurrentPatientProvider?.SetOpenedPlan(_plan);

			StartPlanPopulation(plan_id, plan_bl);
		}

		/// <summary>
		/// A failed plan lookup is logged, as a failed population is, and the placeholder stays.
		/// </summary>
		private async void ProcessPatient(PatientVM _patient)
		{
			try
			{
				await ProcessPatientAsync(_patient);
			}
			catch (Exception ex)
			{
				Log.LogManager.GetLogger()?.Error(ex);
			}
		}

		private void ProcessSeries(SeriesVM _series)
		{
			var series_id = _series.DbID;
			var series_bl = _series.SeriesBL;

			CurrentPatientProvider?.SetOpenedPatient(_series.Patient);

			StartSeriesPopulation(_series.Patient.DbID, series_id, series_bl);
		}

		private async Task ProcessPatientAsync(PatientVM _patient)
		{			
			var id = _patient.DbID;
			var patient_bl = _patient.PatientBL;
			var plan_bl = _patient.PlanBL;

			CurrentPatientProvider?.SetOpenedPatient(_patient);

            // The first listed plan, or null when there is none, is marked as opened while the
            // single plan id is looked up.
            var plan_vm = _patient.Plans?.FirstOrDefault();
            CurrentPatientProvider?.SetOpenedPlan(plan_vm);

            var plan_id = await patient_bl.GetSinglePlanAsync(id);
			// With a null id no population starts, and the placeholder viewer remains.
			if (plan_id != null) StartPlanPopulation(plan_id.Value, plan_bl);
		}

		private void StartPlanPopulation(long _plan_id, INewBL_Plan _plan_bl)
		{
			var partial_data_model_populator_support = GetPartialDataModelPopulatorSupport();
			// The wrapper is stored so the handler can remove exactly this delegate when the event
			// fires.
			mOpenableDataInitializationFinished = EventTools.EventHandlerDispatched<EventTools.AddedEventArgs<DM.IDataCommon>>(OpenableDataInitializationFinished);
			partial_data_model_populator_support.OpenableDataInitializationFinished += mOpenableDataInitializationFinished;
			partial_data_model_populator_support.StartPopulatePlanRelatedObjectsAsync(_plan_id, _plan_bl);
		}

		private void StartSeriesPopulation(long _patient_id, long _series_id, INewBL_Series _series_bl)
		{
			var partial_data_model_populator_support = GetPartialDataModelPopulatorSupport();
			mOpenableDataInitializationFinished = EventTools.EventHandlerDispatched<EventTools.AddedEventArgs<DM.IDataCommon>>(OpenableDataInitializationFinished);
			partial_data_model_populator_support.OpenableDataInitializationFinished += mOpenableDataInitializationFinished;
			partial_data_model_populator_support.StartPopulateSeriesObjectsAsync(_patient_id, _series_id, _series_bl);
		}

		private PartialDataModelPopulatorSupport GetPartialDataModelPopulatorSupport()
		{
			var data_framework = GetDataFramework();

			IDataModelAbstraction data_model_abstraction = data_framework.GetDataModelAbstraction();
			INewBL_ObjectQueries new_object_queries = data_framework.ObjectQueries;

			// The populator is told whether a database service is present.
			bool database = data_framework.DatabaseBL != null;
			return new PartialDataModelPopulatorSupport(data_framework, database, new_object_queries, data_model_abstraction);
		}

		private void OpenableDataInitializationFinished(object _sender, EventTools.AddedEventArgs<DM.IDataCommon> _e)
		{
			if (_sender is PartialDataModelPopulatorSupport)
			{
				(_sender as PartialDataModelPopulatorSupport).OpenableDataInitializationFinished -= mOpenableDataInitializationFinished;

				// Objects other than plans or series leave the placeholder in place.
				if (_e.ObjectAdded is IPlan || _e.ObjectAdded is ISeries)
				{
					IPlan open_plan = (_e.ObjectAdded as IPlan);
					ISeries open_series = (_e.ObjectAdded as ISeries);

					Open(open_plan, open_series);
				}
			}
		}

		private void Open(IPlan _plan_dm, ISeries _series_dm = null)
		{
			// A plan or a series is needed. A series-only open passes a null plan, so the
			// structure set passed on is null.
			if (_plan_dm == null && _series_dm == null) return;

			var image_wa = TheApp.CreateNewImageViewerViewModel(_plan_dm, _series_dm, CurrentPatientProvider);

			(TheApp.MainWindow  as MainWindow)?.ResetWA(image_wa);

			GetDataFramework()?.PopulateAdditionalData(_plan_dm?.StructureSet);
		}

		#endregion

		#region Private Properties

		private Telvivel.App TheApp { get; }
		private ICurrentPatientProvider CurrentPatientProvider { get; set; }

		private BL.DataFramework GetDataFramework() { return TheApp?.DataFramework; }

		#endregion
	}
}
