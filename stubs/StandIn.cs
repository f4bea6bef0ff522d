namespace StandIn { }
