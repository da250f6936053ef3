/*
 * Connects the model's ExternalLibrary contract to a native library, TestAPI, through P/Invoke.
 * Load subscribes ShowMessage, which shows a message box, to the private QuestionAsked event. It
 * then asks the native side for track records 0 and 1 and for a two-element automation point
 * array, and prints a few returned values to the console. The event keeps its handler list in the
 * questionAsked field and updates it without locks.
 */
namespace TestApiBridge
{
    using BraviBex.Model;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    internal class TestApiLibrary : ExternalLibrary
    {
        [DllImport("TestAPI", EntryPoint = "prcGetNumberOfTracks")]
        private static extern int GetNumberOfTracks();
        [DllImport("TestAPI", EntryPoint = "prcGetTrackInfo")]
        private static extern void GetTrackInfo(int idx, ref TrackStruct track);
        [DllImport("TestAPI", EntryPoint = "prcGetAutomationPointList")]
        private static extern void GetAutomationPointList([In][Out] AutomationPointStruct[] aps, int NumOfPoints);
        [DllImport("TestAPI", EntryPoint = "UserInput")]
        private static extern void UserInput(MessageCallback askQuestionCallback);

        public override double Implemented_API_Version
        {
            get { throw new NotImplementedException(); }
        }

        public override List<int> SupportedAudioFormats
        {
            get { return null; }
        }

        public override List<int> SupportedSampleRates
        {
            get { throw new NotImplementedException(); }
        }

        public override List<FrameRateClass> SupportedFrameRates
        {
            get { throw new NotImplementedException(); }
        }

        public override List<int> SupportedBitRates
        {
            get { throw new NotImplementedException(); }
        }

        private void ShowMessage(string a)
        {
            MessageBox.Show(a);
        }

        public override bool Load(string sourceFilePath, string targetFilePath)
        {
            MessageCallback userInterfaceCallback = ShowMessage;
            // Each Load call adds one more ShowMessage subscription, because Delegate.Combine
            // keeps duplicates; after three loads, a raised question would show three message
            // boxes.
            QuestionAsked += ShowMessage;

            List<TrackStruct> tracks = new List<TrackStruct>();
            TrackStruct track;

            // The loop bound is the literal 2, so exactly two tracks are requested; the count from
            // GetNumberOfTracks plays no part here.
            for (int x = 0; x < 2; x++)
            {
                track = new TrackStruct();
                GetTrackInfo(x, ref track);
                Console.Out.WriteLine("....track # " + track.Number);
                tracks.Add(track);
            }

            var automationPoints = new AutomationPointStruct[2];
            GetAutomationPointList(automationPoints, 2);
            Console.Out.WriteLine("amount # " + automationPoints.Length);
            // Index 1 is the last element of the two-element array filled above.
            Console.Out.WriteLine("Time0 # " + automationPoints[1].Value);

            Console.Out.WriteLine("amount # " + tracks.Count);

            return true;
        }

        private void IgnoreMessage(string a)
        {
        }

        public override bool Save(string sourceFilePath, string targetFilePath)
        {
            throw new NotImplementedException();
        }

        public override bool LoadNewProject(Project newProject)
        {
            throw new NotImplementedException();
        }

        protected override int MapFadeToInternalId(string sFadeType, double dDefaultint)
        {
            throw new NotImplementedException();
        }

        protected override void SetFormatSpecifications()
        {
        }

        public override void ConvertFade(Fade fade)
        {
            throw new NotImplementedException();
        }

        public override string DetectTimeSignature(string cFilePath)
        {
            return string.Empty;
        }

        private event MessageCallback QuestionAsked
        {
            // Lock-free add: read the current delegate, build the combined one, and store it only
            // if the field still holds what was read. If another thread changed it in between,
            // CompareExchange returns the newer value and the loop retries, so no concurrent
            // subscription is lost.
            add
            {
                var num3 = this.questionAsked;
                MessageCallback a;
                do
                {
                    a = num3;
                    var value2 = (MessageCallback)Delegate.Combine(a, value);
                    num3 = Interlocked.CompareExchange(ref questionAsked, value2, a);
                }
                while (!ReferenceEquals(num3, a));
            }
            // Same compare-and-swap retry as add, but with Delegate.Remove, which yields null once
            // the last handler is gone and leaves the list as it was if the handler was never
            // added.
            remove
            {
                var num3 = this.questionAsked;
                MessageCallback left;
                do
                {
                    left = num3;
                    var value2 = (MessageCallback)Delegate.Remove(left, value);
                    num3 = Interlocked.CompareExchange(ref questionAsked, value2, left);
                }
                while (!ReferenceEquals(num3, left));
            }
        }

        private MessageCallback questionAsked;

        private delegate void MessageCallback(string aQuestion);

    }
}
