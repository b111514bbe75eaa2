/*
 * Declares a random source whose state is held by the caller in a dictionary, created from an
 * optional seed.
 */
using System;
using System.Collections.Generic;

namespace gs.random
{
    /*
     * Interface that represents a source of randomness that exposes a `next` method.
     */
    
    public interface Random
    {
        
        uint next( IDictionary< string, object > state );
        
        IDictionary< string, object > createState( uint seed = uint.MaxValue );
        
    }
}
