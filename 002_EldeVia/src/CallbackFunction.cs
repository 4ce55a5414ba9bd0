/*
 * A function in a Deferred's callback or errback chain.
 */
public delegate object CallbackFunction(object result, object[] args);
