        .byte $66
