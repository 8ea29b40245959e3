using System;
using System.Collections.Generic;

/*
 	Class named Session
	Feature: hold related contact informations between server and client during a communication
	The contact includes the update request, the update response, the deferred updates and the current session state.
	
	This class is designed as a session container to hold the communicating state between the server and the client.
*/
namespace Rendavan.Engine
{
	public class Session
	{
        /*
         * holds the update request of the session
         */
        private System.Collections.IList updateRequest;

        public System.Collections.IList UpdateRequest
        {
            get { return updateRequest; }
            set { updateRequest = value; }
        }
        /*
	     * holds the update response of the session
	     */
        private System.Collections.IList updateResponse;

        public System.Collections.IList UpdateResponse
        {
            get { return updateResponse; }
            set { updateResponse = value; }
        }
        /*
	     * holds the current state of the session
	     */
        private State state;

        /// <summary>
        /// Plain read and write; nothing checks that a state change follows the order of the enum
        /// values.
        /// </summary>
        public State SessionState
        {
            get { return state; }
            set { state = value; }
        }
        /*
        * Possible states of the session
        */
        public enum State
        {
            CANDIDATE,
            APPLICABILITY,
            INSTALLATION,
            VIEW_README,
            VIEW_LICENSE,
            DOWNLOADING
        };
        /*
	     * Holds the collection of deferred updates 
	     */
        private System.Collections.IList deferredUpdates;

        public System.Collections.IList DeferredUpdates
        {
            get { return deferredUpdates; }

            set { deferredUpdates = value; }
        }

        /**
        * holds the exception thrown between client and server
        */
        private System.Exception gex;
        /// <summary>
        /// Holds the last exception recorded for this session; setting it replaces any earlier one,
        /// and null clears it.
        /// </summary>
        public System.Exception Gex
        {
            get {return gex;}
            set {gex = value;}
        }

		/**
		 * List of the sources referenced by the packages and by the catalog.
		 */
         public HashSet<String> Sources = new HashSet<String>();

    }
}
