namespace App.Media {
    public enum CacheState {
        Pending,
        Active,
        Closed
    }
}
