namespace App.Media {
    public enum LogLevel {
        Debug,
        Info
    }
}
