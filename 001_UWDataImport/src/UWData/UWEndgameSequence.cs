/*
 * Runs a one-shot endgame sequence. Launch spawns an object at the volcano centre, posts a
 * message, takes the host camera if one exists, and hands fStep to the scheduler. On each advance,
 * fStep turns elapsed ticks and the frame count into a flight step and moves the camera when that
 * step changes. At step 64, fFinish releases the camera, sets quest flag 36 to 255, travels to the
 * void level and posts a final message. The fields carry the world, host and timing between calls,
 * and IsLaunching allows only one sequence to run at a time.
 */
using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// UW2 Slasher endgame: spawn the moongate link at the volcano, drag the camera
    /// toward it on the scheduler clock, then set quest flag 36 and travel to the void.
    /// </summary>
    public sealed class UWEndgameSequence
    {
        public interface IHost
        {
            bool TryGetCamera(out UWVector3 pOPosition, out float pfYaw);
            void BeginCamera(UWMoongateFlight.Pose pOPose);
            void SetCameraPose(UWMoongateFlight.Pose pOPose);
            void EndCamera();
        }

        public const int RendingSoundMessage = 279;
        private const int SlasherDraggedMessage = 280;
        private const int SuckedThroughMessage = 281;

        public const int MoongateLink = 704;

        private IHost mIHost;
        private IUWWorld mOWorld;
        private UWWorldScheduler mOSchedule;
        private UWMoongateFlight mOFlight;
        private bool mbHasCamera;
        private float mfStepSeconds;
        private bool mbStarted;
        private long mlStartTick;
        private int miFrames;
        private int miShownStep;

        public bool IsLaunching { get; private set; }

        /// <summary>Starts the drag on the scheduler clock; false when a launch is already live.</summary>
        public bool Launch(IUWWorld pOWorld, IHost pIHost, UWWorldScheduler pOSchedule, float pfStepSeconds)
        {
            // A second launch while IsLaunching is set is refused, as is a null world, host or
            // scheduler, and no state changes.
            if (IsLaunching || pOWorld == null || pIHost == null || pOSchedule == null)
            {
                return false;
            }

            IsLaunching = true;
            mOWorld = pOWorld;
            mIHost = pIHost;
            mOSchedule = pOSchedule;
            mfStepSeconds = pfStepSeconds;
            mbStarted = false;
            miFrames = 0;

            int iVolcano = mOWorld.Session.Rules.Story.Volcano.Centre;
            mOWorld.SpawnNewObject(346, new UWTilePos(iVolcano, iVolcano), MoongateLink, UWWorldEdit.Arrival.PutDown); // Moongate Link
            mOWorld.Presentation.AddGeneralMessage(SlasherDraggedMessage);

            // With no camera, the flight starts from the origin so step timing still runs, but no
            // poses go to the host.
            mbHasCamera = mIHost.TryGetCamera(out UWVector3 oStart, out float fYaw);
            mOFlight = UWMoongateFlight.From(
                mbHasCamera ? oStart : new UWVector3(0f, 0f, 0f), fYaw, iVolcano,
                iVolcano);
            if (mbHasCamera)
            {
                mIHost.BeginCamera(mOFlight.StartPose);
                mIHost.SetCameraPose(mOFlight.PoseAt(0));
            }
            miShownStep = 0;
            mOSchedule.EveryAdvance(fStep);
            return true;
        }

        private bool fStep()
        {
            // The first call only records the start tick, so elapsed time and frames both begin at
            // zero; later calls count frames.
            if (!mbStarted)
            {
                mbStarted = true;
                mlStartTick = mOSchedule.Now;
            }
            else
            {
                miFrames++;
            }

            int iStep = UWMoongateFlight.StepAt(mfStepSeconds, mOSchedule.Now - mlStartTick, miFrames);
            // Reaching step 64 ends the sequence: fFinish runs and false is returned instead of
            // true.
            if (iStep >= 64)
            {
                fFinish();
                return false;
            }
            // A pose is sent only when the step changes, so two advances that both land on step 5
            // send one pose.
            if (iStep != miShownStep && mbHasCamera)
            {
                mIHost.SetCameraPose(mOFlight.PoseAt(iStep));
            }
            miShownStep = iStep;
            return true;
        }

        private void fFinish()
        {
            if (mbHasCamera)
            {
                mIHost.EndCamera();
            }
            IsLaunching = false;

            UWQuestFlags.Set(36, 255);

            UWRules oOIRules = mOWorld.Session.Rules;
            mOWorld.TravelTo(oOIRules.Levels.Void, oOIRules.Story.VoidLanding.TileX, oOIRules.Story.VoidLanding.TileY);
            mOWorld.Presentation.AddGeneralMessage(SuckedThroughMessage);

            // After travel the references are dropped, and because IsLaunching is already cleared,
            // Launch can start a new sequence.
            mIHost = null;
            mOWorld = null;
        }
    }
}
